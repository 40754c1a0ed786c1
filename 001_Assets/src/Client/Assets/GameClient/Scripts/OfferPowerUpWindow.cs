/*
 * Shows a one-time offer that upgrades one hero by animating its portrait from the hero as
 * currently owned to the same hero with the offer's rewards applied. show builds both hero copies
 * through createHeroCopy and lets the base window fill the reward list, with rewardItemAction
 * styling each item. It then sizes the reward column and schedules each item to appear in turn,
 * and starts animationsCoroutine. The coroutine runs the level animation first, then one star
 * animation per enhancement gained, and finally the highlight; event handlers flip _arrowsAnimate
 * and count down _starsCount to move it along. OnDestroy cancels the coroutine if it is still
 * running.
 */
using System.Collections;
using System.Collections.Generic;

using Common;

using Data.GameObjects;


using Game;
using Game.Auxiliary;
using Game.Gear;
using Game.Inventory;

using GameGUI.Widgets;

using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class OfferPowerUpWindow : OfferWindow
    {
        private const string RewardItemLevelUpCommentName = "RewardItemLevelUpComment";
        
        [SerializeField]
        private int _rewardItemsAppearPauseMs = 200;
        [SerializeField]
        private HeroPortraitExtension _heroPortrait;
        [SerializeField]
        private List<Sprite> _rarityCards;
        [SerializeField]
        private Image _rarityCard;

        /// <summary>
        /// Reward column taken from the primary inventory in Awake; animateRewards sizes it and
        /// then disables it.
        /// </summary>
        private VerticalLayoutGroup _rewardsGroup;
        
        /// <summary>
        /// Stays true while the level-up experience animation runs; onExperienceAnimationComplete
        /// clears it, and the coroutine polls it.
        /// </summary>
        private bool _arrowsAnimate; 
        /// <summary>
        /// Star animations still to play, starting at the enhancement gained; each
        /// onStarAnimationFinished lowers it by one.
        /// </summary>
        private int _starsCount;
        /// <summary>
        /// Kept so OnDestroy can cancel the animation if the window goes away mid-sequence.
        /// </summary>
        private ICoroutineState _animationCoroutine;

        /// <summary>
        /// Built with no rewards: current level, enhancement, gear level and equipment, with
        /// experience zeroed.
        /// </summary>
        private PlayerHero _beforePlayerHero;
        private PlayerHero _afterPlayerHero;

        private readonly LazyInjection<IHeroesLibrary> _heroesLibrary = new LazyInjection<IHeroesLibrary>();
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private readonly LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
        private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
        private readonly LazyInjection<IHomeThreadHelper> _homeThreadHelper = new LazyInjection<IHomeThreadHelper>();
        private readonly LazyInjection<ISimpleLibrary<GearTemplate>> _gearLibrary = new LazyInjection<ISimpleLibrary<GearTemplate>>();

        public override bool closeOnPurchase
        {
            get
            {
                return true;
            }
        }

        protected override SplashColorSet defaultSplashColor
        {
            get
            {
                return SplashColorSet.Warning;
            }
        }

        protected override string defaultSplashText
        {
            get
            {
                return "<line-height=100%><size=42>ONE-TIME \n OFFER!</size>";
            }
        }

        protected override List<float> defaultSplashAnchor
        {
            get
            {
                return new List<float> { 84f, 67f };
            }
        }

        private bool isLevelUp
        {
            get
            {
                // True only when the offer's experience lifts the hero past its current level; it
                // drives the arrow animation, the level comment and the reward alignment.
                return _afterPlayerHero.level > _beforePlayerHero.level;
            }
        }
        
        protected override void Awake()
        {
            _safeTimer = new SafeTimeCounter(1500);
            base.Awake();
            // The layout group is read after base.Awake, because the primary inventory it comes
            // from is used by the base window.
            _rewardsGroup = _primaryInventory.GetComponent<VerticalLayoutGroup>();
        }
        
        public override void show(bool isModal, OfferData offerData, OfferItemData offerItemData, PlayerHero referenceHero = null)
        {
            _primaryInventory.referenceHero = referenceHero;
            // Only the first hero in the level_up rewards is shown. Enhancement and gear level
            // fall back to 0 when that hero has none, and createHeroCopy treats 0 as keeping the
            // current value.
            var heroId = offerData.rewards.level_up.first().Key;
            var rewardLevel = offerData.rewards.level_up[heroId];
            var rewardEnhancement = offerData.rewards.enhancement.ContainsKey(heroId) ? offerData.rewards.enhancement[heroId] : 0;
            var gearLevel = offerData.rewards.gear_level.ContainsKey(heroId) ? offerData.rewards.gear_level[heroId] : 0;
            _beforePlayerHero = createHeroCopy(heroId, 0, 0, 0, null);
            _afterPlayerHero = createHeroCopy(heroId, rewardLevel, gearLevel, rewardEnhancement, offerData.rewards.inventory);
            
            _heroPortrait.Init(_beforePlayerHero);
            _heroPortrait.heroPortrait.setEnhancementRarity(_beforePlayerHero.goHero.Rarity);
            _heroPortrait.heroPortrait.experience.hideExceptLock();
            
            // The rarity card backdrop is picked by the hero's rarity as it stands before the
            // offer.
            _rarityCard.sprite = _rarityCards[(int) _beforePlayerHero.goHero.Rarity];
            
            // The reference hero was already handed to the inventory above, so base.show receives
            // null here.
            base.show(isModal, offerData, offerItemData, null);
            
            // A lone reward that is not a level-up is pinned to the top instead of using the
            // group's own alignment.
            if (_primaryInventory.itemsCount == 1 && !isLevelUp)
            {
                _rewardsGroup.childAlignment = TextAnchor.UpperCenter;
            }
            
            // This must follow base.show, because animateRewards reads the filled inventory's item
            // count and its first child.
            animateRewards();
            _animationCoroutine = _homeThreadHelper.instance.executeCoroutine(animationsCoroutine());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_animationCoroutine != null)
            {
                _animationCoroutine.cancel();
            }
        }

        private IEnumerator animationsCoroutine()
        {
            // When there is no level-up, the flag starts false and the first wait passes at once.
            _arrowsAnimate = isLevelUp; 
            // For example, going from enhancement 2 to 4 gives 2 star animations to wait for; no
            // gain gives 0 and skips that stage.
            _starsCount = _afterPlayerHero.enhancement - _beforePlayerHero.enhancement;
            // The handlers are subscribed before animateOfferUpgraded starts, so the completion
            // event cannot be missed.
            _heroPortrait.heroPortrait.experience.onExperienceAnimationComplete += onExperienceAnimationComplete;
            _heroPortrait.heroPortrait.onHeroChanged += onHeroChanged;
            _heroPortrait.heroPortrait.experience.animateWithLevels = _heroPortrait.heroPortrait.experience.animatePowerUp = true;
            _heroPortrait.heroPortrait.animateOfferUpgraded(_beforePlayerHero, _afterPlayerHero);
            _heroPortrait.heroPortrait.experience.hideExceptLock();
            _heroPortrait.heroPortrait.setWeight(_afterPlayerHero.goHero.Weight);
            
            //Waiting for animation to finish
            yield return new WaitForCondition(() => !_arrowsAnimate);
            _heroPortrait.heroPortrait.experience.onExperienceAnimationComplete -= onExperienceAnimationComplete;
            _heroPortrait.heroPortrait.onHeroChanged -= onHeroChanged;
            // The star animation is triggered only when enhancement actually rises; otherwise
            // _starsCount is already 0 or less and the next wait ends immediately.
            if (_starsCount > 0)
            {
                _heroPortrait.heroPortrait.onStarAnimationFinished += onStarAnimationFinished;
                _heroPortrait.heroPortrait.GetComponent<Animator>().SetTrigger("StartArrowLayer");
            }

            yield return new WaitForCondition(() => _starsCount <= 0);
            
            // Both stages are done at this point, so the handlers are detached and the final
            // highlight plays. Gear is refreshed to the upgraded hero last.
            _heroPortrait.heroPortrait.onStarAnimationFinished -= onStarAnimationFinished;
            _heroPortrait.heroPortrait.GetComponent<Animator>().SetTrigger("OfferHighlight");
            _heroPortrait.heroPortrait.updateGear(_afterPlayerHero);
        }

        private void onHeroChanged()
        {
            // During the upgrade animation, the stars are held at the pre-offer enhancement so the
            // later star animation can add the gained ones.
            _heroPortrait.heroPortrait.setEnhancement(_beforePlayerHero.enhancement, _beforePlayerHero.goHero.Rarity);
        }

        private void onExperienceAnimationComplete(HeroPortraitExperience heroExperience)
        {
            _arrowsAnimate = false;
        }
        
        private void onStarAnimationFinished()
        {
            _starsCount--;
        }

        protected override void showRewards(RecompenseHelper rewards)
        {
            _primaryInventory.setRewards(rewards, rewardItemAction);
        }

        private void rewardItemAction(RewardItem item)
		{
			GUIUtils.setParametersRewardItemsOffer(item,
                new RewardCustomParams
				{
					bigPremPack = true,
                    useImageScale = true
                });
            // Only the level_up reward, which carries the experience amount, gets extra styling: a
            // fixed image size and an 'x' prefix.
            if (item.type == Recompense.level_up)
            {
                if (isLevelUp)
                {
                    // A fresh comment prefab is loaded from Resources for each such item and
                    // parented to it, showing the level reached.
                    var comment = Instantiate(Resources.Load<RewardItemLevelUpComment>("GUI/Widgets/" + RewardItemLevelUpCommentName), item.transform);
                    comment.init(_afterPlayerHero.level);
                }
            
                GUIUtils.setSize(item.image.RectTransform(), new Vector2(125, 100));
            
                item.text = 'x' + item.text;
                // The layout is rebuilt because the item's size and text changed after the base
                // styling.
                GUIUtils.updateLayout(_rewardsGroup, true);
            }
        }

        /// <summary>
        /// Builds a standalone PlayerHero from the stored one. addExp is converted into levels
        /// starting at the current level. When both the leftover and the stored experience are
        /// positive, they are combined and calculateLevel runs again with the next level as an
        /// extra argument. A zero addExp keeps the current level.
        /// </summary>
        private PlayerHero createHeroCopy(string heroName, int addExp, int newGearLevel, int newEnhancement, Dictionary<string, int> addInventory)
        {
            var currentHero = _playerState.instance.state.heroes.by_id[heroName];
            
            var heroCopy = new PlayerHero
            {
                id = heroName,
                l = currentHero.level
            };

            if (addExp > 0)
            {
                heroCopy.exp = addExp;
                _heroesLibrary.instance.calculateLevel(heroName, ref heroCopy.l, ref heroCopy.exp);
                //Experience of a new level is calculated from the limit of the previous one
                if (heroCopy.exp > 0 && currentHero.exp > 0)
                {
                    heroCopy.exp += currentHero.exp;
                    _heroesLibrary.instance.calculateLevel(heroName, ref heroCopy.l, ref heroCopy.exp, heroCopy.l + 1);
                }
            }

            // Experience is always cleared; the copy is used only to show levels and stats.
            heroCopy.exp = 0;
            
            // A copy at level 0 keeps the default status.
            if (heroCopy.l > 0) heroCopy.status = GOHeroStatus.available;
            heroCopy.enhancement = newEnhancement > 0 ? newEnhancement : currentHero.enhancement;
            heroCopy.gear_level = newGearLevel > 0 ? newGearLevel : currentHero.gear_level;
            heroCopy.gear = currentHero.gear;
            // Gems and skillbooks become new lists, so equip's slot replacements do not change the
            // stored hero's lists.
            heroCopy.gems = new List<GearData>(currentHero.gems);
            heroCopy.skillbooks = new List<GearData>(currentHero.skillbooks);

            if (addInventory != null)
            {
                foreach (var entry in addInventory)
                {
                    // Each inventory key is split into a general id, which is looked up in the
                    // gear library, and a tier that int.Parse must be able to read as a number.
                    // Ids not found in the library, or of any type other than gem or skillbook,
                    // are ignored.
                    var tier = Inventory.TierId(entry.Key);
                    var generalId = Inventory.GeneralId(entry.Key);
                    var item = _gearLibrary.instance.itemById(generalId);
                    if (item != null)
                    {
                        if (item.type == GOInventoryType.gear_gem)
                        {
                            equip(heroCopy.gems, generalId, int.Parse(tier));
                        }
                        else if (item.type == GOInventoryType.gear_skillbook)
                        {
                            equip(heroCopy.skillbooks, generalId, int.Parse(tier));
                        }
                    }
                }
            }

            heroCopy.goHero = _goHeroFactory.instance.getHero(heroName, heroCopy.l, heroCopy.enhancement, heroCopy.gear_level, heroCopy.gear, heroCopy.gems, heroCopy.skillbooks);
                    
            return heroCopy;
        }

        /// <summary>
        /// Puts the item into the first slot whose item_id is null or empty. If every slot is
        /// filled, the item is silently dropped.
        /// </summary>
        private void equip(List<GearData> gearList, string itemId, int tier)
        {
            for (var i = 0; i < gearList.Count; i++)
            {
                if (string.IsNullOrEmpty(gearList[i].item_id))
                {
                    gearList[i] = new GearData
                    {
                        item_id = itemId,
                        tier = tier,
                        equipped = 1
                    };
                    break;
                }
            }
        }

        private void animateRewards()
        {
            // The height is computed rather than left to the layout, assuming every child is as
            // tall as the first one. For example, padding 10 and 10, spacing 5 and three items 100
            // tall give 20 + 10 + 300 = 330. At least one child must exist.
            _rewardsGroup.GetComponent<LayoutElement>().preferredHeight =
                _rewardsGroup.padding.top + _rewardsGroup.padding.bottom
                                          + _rewardsGroup.spacing * (_primaryInventory.itemsCount - 1) +
                                          _rewardsGroup.transform.GetChild(0).gameObject.RectTransform().rect.height *
                                          _primaryInventory.itemsCount;
            GUIUtils.updateLayout(_rewardsGroup, true);
            // The group is disabled after its final layout, so hiding and showing items later does
            // not move the others.
            _rewardsGroup.enabled = false;
            _primaryInventory.forEach(item =>
            {
                item.gameObject.SetActive(false);
                var delay = (item.transform.GetSiblingIndex() + 1) *  _rewardItemsAppearPauseMs;
                _scheduler.instance.schedule(delay, itm =>
                {
                    // The item may already be destroyed when the scheduled call fires, for example
                    // if the window closed, so it is checked through Unity's object null test
                    // first.
                    if (itm != null && (itm as RewardItem) != null && (itm as RewardItem).gameObject != null)
                    {
                        (itm as RewardItem).gameObject.SetActive(true);
                    }
                }, item);
              
            }); 
        }
    }
}
