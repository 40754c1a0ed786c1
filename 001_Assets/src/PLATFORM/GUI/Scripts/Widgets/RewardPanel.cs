/*
 * Fills this GUI object with one RewardItem per reward entry taken from a RecompenseHelper.
 * setRewards always clears first, then sends currency-like stats through checkCreatePanel,
 * inventory loot through setLoot and hero experience through setHeroes. All three build items with
 * createItem, which picks the sprite, visual style, background and the sibling slot given by
 * _order. _items and _itemsCount are shared state: with _optimize on, items are pooled and only
 * deactivated between fills; otherwise they are destroyed and rebuilt. The optional callback runs
 * once for each item created, after it has been filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Gear;
using Game.Inventory;
using Game.Store;
using Platform;
using UnityEngine;
using Type = GameGUI.Tooltip.Type;

namespace GameGUI
{
    /// <summary>
    /// Reward panel.
    /// </summary>
    public class RewardPanel : GUIView
    {
        /// <summary>
        /// Item name format.
        /// </summary>
        public enum ItemNameFormat
        {
            /// <summary>
            /// Count
            /// </summary>
            Count = 0, //1

            /// <summary>
            /// XCount
            /// </summary>
            XCount, //x1
            /// <summary>
            /// XCountName
            /// </summary>
            /// <remarks>for Loot</remarks>
            XCountName //x1 Name
        }

        /// <summary>
        /// Chooses how setLoot writes an item's count, e.g. 3 becomes "3", "x3" or "x3 Name".
        /// </summary>
        [SerializeField]
        private ItemNameFormat _itemNameFormat;

        /// <summary>
        /// When off, createItem passes Background.None; when on, inventory items get
        /// Background.Inventory and all others Background.Default.
        /// </summary>
        [SerializeField]
        private bool _backgrounds;

        /// <summary>
        /// When on, every item gets Visual.Custom and the _primary/_secondary lists are ignored.
        /// </summary>
        [SerializeField]
        private bool _preserveItemVisuals;

        [SerializeField]
        private string _rewardItemName = "RewardItem";

        /// <summary>
        /// Turns on pooling: clear deactivates items instead of destroying them, and createItem
        /// reactivates them in list order.
        /// </summary>
        [SerializeField]
        private bool _optimize;

        /// <summary>
        /// Types drawn with Visual.Primary; a type listed here and in _secondary counts as primary,
        /// because this list is checked first.
        /// </summary>
        [SerializeField]
        private List<Recompense> _primary = new List<Recompense>();

        [SerializeField]
        private List<Recompense> _secondary = new List<Recompense>();

        /// <summary>
        /// Scales hero portraits, e.g. 1.5 turns the 100x140 base into 150x210 and also scales the
        /// text's x offset.
        /// </summary>
        [SerializeField]
        private float _heroItemSizeMult = 1f;

        /// <summary>
        /// Together with showZeroForType, lets a single stat type be shown at 0; this only applies
        /// while showedTypes is empty.
        /// </summary>
        public bool showZero;
        public Recompense showZeroForType;
        public string rewardFormat;

        /// <summary>
        /// When non-empty, acts as a whitelist for checkCreatePanel and disables its zero filter,
        /// so listed types show even at 0.
        /// </summary>
        public List<Recompense> showedTypes = new List<Recompense>();
        /// <summary>
        /// Always wins: a type listed here is skipped even if showedTypes lists it, and it can
        /// block inventory and hero_exp as a whole.
        /// </summary>
        public List<Recompense> dontShowedTypes = new List<Recompense>();
        /// <summary>
        /// Caps the number of items in one fill; 0 or less means no cap.
        /// </summary>
        public int maxShowedCount;

        private static readonly string HeroSpritesFolder = "HeroesPortraits";
        private static readonly Vector2 HeroItemSize = new Vector2(100, 140f);
        private static readonly string GearLevelUpIcon = "{0}_gear_booster_01";

        private static readonly string EnhanceSpriteCollectionPath = "GUI/Sprites/enhancement";
        private static readonly string EnhanceIcon = "enhance_icon_{0}";

        private static readonly string HeroCardsTooltipId = "hero_cards";

        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private readonly LazyInjection<ISimpleLibrary<Booster>> _boosterLibrary = new LazyInjection<ISimpleLibrary<Booster>>();
        private readonly LazyInjection<ISimpleLibrary<GearTemplate>> _gearLibrary = new LazyInjection<ISimpleLibrary<GearTemplate>>();
        private readonly LazyInjection<IHeroesLibrary> _heroesLibrary = new LazyInjection<IHeroesLibrary>();

        /// <summary>
        /// Display order used by createItem to pick the sibling slot for a new item. A type missing
        /// from the list, such as clan_points, has index -1, so it stops at the first RewardItem
        /// child it meets and sorts first.
        /// </summary>
        private readonly List<Recompense> _order = new List<Recompense>
        {
            Recompense.level_up,
            Recompense.enhancement,
            Recompense.gear_level,
            Recompense.gold,
            Recompense.premium,
            Recompense.vip_points,
            Recompense.autobattle_points,
            Recompense.inventory,
            Recompense.exp,
            Recompense.hero_exp,
            Recompense.battle_points,
            Recompense.clan_rating,
            Recompense.tech_points
        };

        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        /// <summary>
        /// Number of items in use for the current fill; in pooled mode it can be smaller than
        /// _items.Count.
        /// </summary>
        private int _itemsCount;

        private readonly List<RewardItem> _items = new List<RewardItem>();

        public int itemsCount
        {
            get { return _itemsCount; }
        }

        public ItemNameFormat ItemNameFrmt
        {
            set { _itemNameFormat = value; }
        }

        public string RewardItemName
        {
            set { _rewardItemName = value; }
        }

        public PlayerHero referenceHero { get; set; }

        public void setRewards(RecompenseHelper reward, Action<RewardItem> rewardItemAction = null)
        {
            setRewards(reward, null, rewardItemAction);
        }

        public void setRewardsWithoutLoot(RecompenseHelper reward, Action<RewardItem> rewardItemAction = null)
        {
            setRewards(reward, null, rewardItemAction, false);
        }

        /// <summary>
        /// Creation order does not set the display order, because createItem places each item by
        /// _order. A null reward is treated as an empty helper, and a null rewardAdditional means
        /// no secondary amounts.
        /// </summary>
        public void setRewards(RecompenseHelper reward, RecompenseHelper rewardAdditional, Action<RewardItem> rewardItemAction = null, bool wihtLoot = true)
        {
            clear();
            reward = reward ?? new RecompenseHelper();

            // Level-up, enhancement and gear-level entries are keyed by hero id, so they are shown
            // only for referenceHero. The enhancement and gear-level updaters read referenceHero's
            // data, which requires it to be set.
            if (referenceHero != null)
            {
                if (reward.level_up.ContainsKey(referenceHero.id))
                {
                    checkCreatePanel(Recompense.level_up, reward, rewardAdditional, rewardItemAction: rewardItemAction);
                }
                if (reward.enhancement.ContainsKey(referenceHero.id))
                {
                    checkCreatePanel(Recompense.enhancement, reward, rewardAdditional, rewardItemAction: rewardItemAction);
                }
                if (reward.gear_level.ContainsKey(referenceHero.id))
                {
                    checkCreatePanel(Recompense.gear_level, reward, rewardAdditional, rewardItemAction: rewardItemAction);
                }
            }
            
            checkCreatePanel(Recompense.gold, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.premium, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.exp, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.vip_points, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.battle_points, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.autobattle_points, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.clan_points, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.clan_rating, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            checkCreatePanel(Recompense.tech_points, reward, rewardAdditional, rewardItemAction: rewardItemAction);
            
            // Passing wihtLoot false skips inventory items; hero experience below is still shown.
            if(wihtLoot) setLoot(reward.inventory, rewardAdditional == null ? null : rewardAdditional.inventory, rewardItemAction);

            setHeroes(reward.hero_exp, rewardAdditional == null ? null : rewardAdditional.hero_exp, rewardItemAction);
        }

        /// <summary>
        /// Visits every entry in _items, including pooled items that are inactive in this fill.
        /// </summary>
        public void forEach(Action<RewardItem> action)
        {
            for(int i=0; i<_items.Count; ++i)
            {
                action(_items[i]);
            }
        }

        /// <summary>
        /// Moves a type to the front of _order. If the type was not in the list, Remove does
        /// nothing and the type is simply added at the front.
        /// </summary>
        public void setFirst(Recompense first)
        {
            _order.Remove(first);

            _order.Insert(0, first);
        }

        public void clear()
        {
            // Pooled items stay as children of this transform, and their slots are reused in index
            // order by createItem.
            if (_optimize)
            {
                for (int i = 0; i < _items.Count; ++i)
                {
                    _items[i].gameObject.SetActive(false);
                }
            }
            else
            {
                SceneUtils.destroyChildren(transform);
                _items.Clear();
            }

            _itemsCount = 0;
        }

        public void setRewardFormat(string format)
        {
            this.rewardFormat = format; 
        }

        /// <summary>
        /// lootDict is first grouped by inventory kind. Entries with a zero count are skipped, and
        /// reaching maxShowedCount ends the whole method rather than just the current group.
        /// </summary>
        private void setLoot(Dictionary<string, int> lootDict, Dictionary<string, int> lootDictAdditional, Action<RewardItem> rewardItemAction = null)
        {
            if (dontShowedTypes.Contains(Recompense.inventory))
            {
                return;
            }

            var dict = RecompenseParser.inventoryByType(lootDict);

            if (dict == null)
            {
                return;
            }

            foreach (var pair in dict)
            {
                foreach (var innerPair in pair.Value)
                {
                    var itemId = innerPair.Key;
                    var itemCount = innerPair.Value;

                    if (itemCount == 0)
                    {
                        continue;
                    }

                    if (maxShowedCount > 0 && _itemsCount >= maxShowedCount)
                    {
                        return;
                    }

                    Booster booster = null;
                    string tierId = null;
                    string spriteName = string.Empty;
                    GearTemplate gear = null;
                    Type tooltipType = Type.reward_item;

                    if (pair.Key == Inventory.Booster)
                    {
                        booster = _boosterLibrary.instance.itemById(itemId);
                        // A booster with an imitate id is shown as that id. The substituted id is
                        // also used for the tooltip item id and for the lookup in
                        // lootDictAdditional.
                        itemId = string.IsNullOrEmpty(booster.client.imitate) ? itemId : booster.client.imitate;

                        spriteName = itemId;
                    }

                    else if (pair.Key == Inventory.Gear)
                    {
                        // Gear ids carry a tier; the tier is split off and the general id is used
                        // for the library lookup.
                        tierId = Inventory.TierId(itemId);

                        itemId = Inventory.GeneralId(itemId);

                        gear = _gearLibrary.instance.itemById(itemId);

                        // Gems need a tier-specific sprite, e.g. id "ruby" at tier "2" gives
                        // "ruby_2"; other gear uses the plain id.
                        spriteName = gear.type == GOInventoryType.gear_gem ? string.Format("{0}_{1}", itemId, tierId) : itemId;

                        if (gear.type == GOInventoryType.gear_gem || gear.type == GOInventoryType.gear_skillbook)
                        {
                            tooltipType = Type.reward_inventory;
                        }
                    }

                    var sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Items", spriteName);

                    var rewardItem = createItem(Recompense.inventory, sprite, itemId, tierId, tooltipType);

                    // Boosters show the tiers that the item may have.
                    if (booster != null)
                    {
                        rewardItem.showTier(booster.client.available_item_tiers);
                    }

                    if (pair.Key == Inventory.Gear && gear != null)
                    {
                        if (gear.type == GOInventoryType.gear_item)
                        {
                            // Gear items show their tier as a number, so tierId must parse as an
                            // integer or int.Parse throws.
                            rewardItem.showTier(int.Parse(tierId));
                        }
                        else if(gear.type == GOInventoryType.gear_gem || gear.type == GOInventoryType.gear_skillbook)
                        {
                            rewardItem.updateBackgroundFrame(GUIConstant.getInventoryFrameSprite(tierId));
                        }
                    }

                    string itemName;
                    switch (_itemNameFormat)
                    {
                        case ItemNameFormat.XCount:
                            itemName = string.Format("x{0}", itemCount);
                            break;
                        case ItemNameFormat.XCountName:
                            string key = String.Empty;

                            if (pair.Key == Inventory.Gear && gear != null
                                && (gear.type == GOInventoryType.gear_gem || gear.type == GOInventoryType.gear_skillbook))
                            {
                                key = LocPath.Item.Name(itemId);
                            }
                            else
                            {
                                key = LocPath.Item.Name(ItemType.booster, itemId);
                            }

                            var name = _localization.instance.localizedOrKey(key);
                            // Example: 1 of an item gives just its localized name, and 3 gives "x3
                            // Name"; a missing translation falls back to the key.
                            itemName = itemCount == 1 ? name : string.Format("x{0} {1}", itemCount, name);
                            break;
                        default:
                            itemName = itemCount.ToString();
                            break;
                    }
 
                    if (lootDictAdditional != null && lootDictAdditional.ContainsKey(itemId))
                    {
                        rewardItem.update(itemName, lootDictAdditional[itemId]);
                    }
                    else
                    {
                        rewardItem.update(itemName, 0);
                    }

                    if (rewardItemAction != null)
                    {
                        rewardItemAction(rewardItem);
                    }
                }
            }
        }

        /// <summary>
        /// Touches only the first _itemsCount entries, which are the items in use for this fill
        /// because createItem fills _items from index 0 upward.
        /// </summary>
        public void setDone(bool isDone)
        {
            for (int i = 0; i < _itemsCount; i++)
            {
                _items[i].setDone(isDone);
            }
        }

        private void setHeroes(Dictionary<string, int> heroesDict, Dictionary<string, int> heroesDictAdditional, Action<RewardItem> rewardItemAction = null)
        {
            if (dontShowedTypes.Contains(Recompense.hero_exp))
            {
                return;
            }

            if (heroesDict == null)
            {
                return;
            }

            if (heroesDictAdditional != null && heroesDictAdditional.Count > 0)
            {
                throw new NotImplementedException();
            }

            foreach (var pair in heroesDict)
            {
                var heroId = pair.Key;

                var sprite = GUIUtils.getBundledSprite(_resourceManager.instance, HeroSpritesFolder, heroId);

                var rewardItem = createItem(Recompense.hero_exp, sprite, heroId, null, Type.reward_stat);
                // Each portrait gets its own copy of the portrait material before
                // setRarityMaterial is applied.
                rewardItem.image.material = Instantiate(GUIConstant.Materials.portrait);
                rewardItem.image.rectTransform.sizeDelta = HeroItemSize * _heroItemSizeMult;

                // Only the x offset of the text scales with _heroItemSizeMult; y stays as
                // authored.
                rewardItem.textRect.anchoredPosition = new Vector2(rewardItem.textRect.anchoredPosition.x * _heroItemSizeMult, rewardItem.textRect.anchoredPosition.y);
                rewardItem.update(pair.Value.ToString(), 0);

                var heroTemplate = _heroesLibrary.instance.heroById(heroId);
                // The rarity material is applied only when the hero template is found.
                if (heroTemplate != null) GUIUtils.setRarityMaterial(rewardItem.image, heroTemplate.rarity, HeroSpritesFolder);

                if (rewardItemAction != null)
                {
                    rewardItemAction(rewardItem);
                }
             }
        }

        /// <summary>
        /// The sprite argument is ignored for the stat types that createItem maps to fixed sprites.
        /// </summary>
        private void checkCreatePanel(Recompense type, RecompenseHelper recompense, RecompenseHelper recompenseAdditional = null,
            Sprite sprite = null, Action<RewardItem> rewardItemAction = null)
        {
            // With no whitelist, the item is skipped only when its main amount is 0, it is not the
            // showZero type, and the additional amount is absent or 0. Example: showZero on,
            // showZeroForType gold, gold 0 means gold is shown as 0 while premium 0 is skipped.
            if (showedTypes.Count == 0)
            {
                bool flag = false;
                if (recompense.byType(type) == 0)
                {
                    if(!showZero || (showZero && showZeroForType != type))
                        if (recompenseAdditional == null || recompenseAdditional.byType(type) == 0)
                        {
                            flag = true;
                        }
                }

                if (flag)
                {
                    return;
                }
            }
            else if (!(showedTypes.Contains(type)))
            {
                return;
            }

            if (dontShowedTypes.Contains(type))
            {
                return;
            }

            // Checked after the type filters, so filtered-out types do not use up the cap.
            if (maxShowedCount > 0 && _itemsCount >= maxShowedCount)
            {
                return;
            }


            var rewardItem = createItem(type, sprite, null, null, Type.reward_stat);

            switch (type)
            {
                case Recompense.enhancement:
                    
                    updateEnhancementItem(rewardItem, recompense);

                    break;

                case Recompense.gear_level:
                    
                    updateGearLevelItem(rewardItem, recompense);

                    break;

                default:
                    // Generic stats show the main amount with rewardFormat, plus the additional
                    // amount or 0 when rewardAdditional is missing.
                    rewardItem.update(recompense.byType(type), rewardFormat,
                    recompenseAdditional == null ? 0 : recompenseAdditional.byType(type));
                    break;
            }

            
            if (rewardItemAction != null)
            {
                rewardItemAction(rewardItem);
            }
        }

        /// <summary>
        /// Shows the enhancement value as a Roman numeral, e.g. 3 becomes "III". The icon is chosen
        /// by referenceHero's lowercase rarity.
        /// </summary>
        private void updateEnhancementItem(RewardItem item, RecompenseHelper recompense)
        {
            var enhancement = recompense.byType(Recompense.enhancement);
            var text = string.Format(_localization.instance.localizedOrKey("dialog/offer_power_up/enhance"), enhancement.ToRoman()); 
            item.update(text, 0); 

            var spriteName = string.Format(EnhanceIcon, referenceHero.goHero.Rarity.ToString().ToLower());
            var collection = Resources.LoadAll<Sprite>(EnhanceSpriteCollectionPath);
            // First throws if the enhancement collection has no sprite with that name.
            item.image.sprite = collection.First(e => { return e.name == spriteName; });
        }

        /// <summary>
        /// Shows the next gear level, e.g. a value of 2 is displayed as "III". The booster icon is
        /// named after the hero's lowercase faction, and a separate gear-up overlay image is added.
        /// </summary>
        private void updateGearLevelItem(RewardItem item, RecompenseHelper recompense)
        {
            var gearLevel = recompense.byType(Recompense.gear_level);
            var text = string.Format(_localization.instance.localizedOrKey("dialog/offer_power_up/gear_level_up"), (gearLevel+1).ToRoman()); 
            item.update(text, 0);

            var spriteName = string.Format(GearLevelUpIcon, referenceHero.goHero.Faction.ToString().ToLower());
            var sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Items", spriteName);
            item.image.sprite = sprite;
            item.showSpetialGearUpImage(GUIUtils.getBundledSprite(_resourceManager.instance, "Items", "gear_up"));
        }

        /// <summary>
        /// Takes a spare pooled item when _optimize is on and one exists; otherwise it instantiates
        /// the prefab named by _rewardItemName and adds it to _items. In non-pooled mode clear
        /// empties _items, so a new instance is created every time.
        /// </summary>
        private RewardItem createItem(Recompense type, Sprite sprite = null, string itemId = null, string tierId = null, Type tooltipType = Type.reward_stat)
        {
            RewardItem rewardItem;

            if (_optimize && _items.Count > _itemsCount)
            {
                rewardItem = _items[_itemsCount];
                rewardItem.gameObject.SetActive(true);
            }
            else
            {
                rewardItem = Instantiate(Resources.Load<RewardItem>("GUI/Widgets/" + _rewardItemName));
                _items.Add(rewardItem);
            }

            _itemsCount++;

            rewardItem.transform.SetParent(transform);
            rewardItem.transform.localPosition = Vector3.zero;
            rewardItem.transform.localScale = Vector3.one;

            // These stat types always use fixed sprites, replacing any sprite passed in; level_up
            // uses the "collection" icon from the transition panel sheet.
            switch (type)
            {
                case Recompense.gold:
                    sprite = GUIConstant.SpriteGold;
                    break;
                case Recompense.premium:
                    sprite = GUIConstant.SpritePremium;
                    break;
                case Recompense.vip_points:
                    sprite = GUIConstant.SpriteVip;
                    break;
                case Recompense.exp:
                    sprite = GUIConstant.SpritePlayerExp;
                    break;
                case Recompense.battle_points:
                    sprite = GUIConstant.SpriteBattlePoints;
                    break;
				case Recompense.autobattle_points:
					sprite = GUIConstant.SpriteAutoBattlePoints;
					break;
                case Recompense.clan_points:
                    sprite = GUIConstant.SpriteClanPoints;
                    break;
                case Recompense.clan_rating:
                    sprite = GUIConstant.SpriteClanRating;
                    break;
                case Recompense.tech_points:
                    sprite = GUIConstant.SpriteTechPoints;
                    break;
                case Recompense.level_up:
                    sprite = Utils.find(Resources.LoadAll<Sprite>(GUIConstant.spritePathResources("transition_panel_icons")), (icon) => { return icon.name == "collection"; });
                    break;
            }
            // Every type except inventory gets its type name as itemId, which overrides any id
            // passed in, hero_exp included.
            if (type != Recompense.inventory)
            {
                itemId = type.ToString();
            }

            var visual = _preserveItemVisuals ? RewardItem.Visual.Custom : (_primary.Contains(type) ? RewardItem.Visual.Primary : (_secondary.Contains(type) ? RewardItem.Visual.Secondary : RewardItem.Visual.Default));

            var background = _backgrounds ? (type == Recompense.inventory ? RewardItem.Background.Inventory : RewardItem.Background.Default) : RewardItem.Background.None;

            // Walks the children in order and stops at the first RewardItem whose type comes later
            // in _order; i counts the children passed before it. Example: children gold (index 3)
            // and exp (index 8), adding premium (index 4) stops at exp with i = 1. Inactive pooled
            // children are counted too.
            int i = 0;

            foreach (Transform child in transform)
            {
                var rewardItemChild = child.GetComponent<RewardItem>();

                if (rewardItemChild != null && _order.IndexOf(type) < _order.IndexOf(rewardItemChild.type))
                {
                    break;
                }

                i++;
            }

            // The type is set before init so that later calls place their items relative to this
            // one.
            rewardItem.type = type;
            rewardItem.init(sprite, i, itemId, tierId, tooltipType, visual, background);

            return rewardItem;
        }
    }
}
