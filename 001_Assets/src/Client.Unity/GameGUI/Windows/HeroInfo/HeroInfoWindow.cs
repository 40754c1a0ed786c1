/*
 * Drives a hero detail window that shows either a player's own hero through show(PlayerHero,
 * PlayerHero) or a bare hero definition such as an enemy through show(GOHero). It fills a header,
 * stat bars, ability icons and the gear, gem and skillbook slot layouts from that data. Both show
 * paths go through showInfo, which loads every section and then reapplies the current layout, and
 * both defer the base window show by one frame. Buttons move between a "first" container of
 * preview buttons and a "second" container of pay buttons. A preview click builds a copied hero
 * with one more enhancement or upgrade level, shows the stat difference and reveals the matching
 * pay element; a mouse click outside the button zone in Update brings the previews back. Shared
 * state includes _playerHero (null on the definition-only path), _currentTab/_currentLayout and
 * the slot view lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Common;
using Core;
using Data;
using StringInject;
using Game;
using Game.Auxiliary;
using Game.HeroCollection;
using Game.Quest;
using Game.Stat;
using GameGUI.Windows.Gear;
using Platform;
using Data.GameObjects;
using Helpers;

namespace GameGUI.Windows.HeroInfo
{
    public partial class HeroInfoWindow : GameplayWindow
    {
        /// <summary>
        /// Tag passed to the log service when setGearData finds a slot view without matching data.
        /// </summary>
        private const string LogTag = "HeroInfoWindow";

        /// <summary>
        /// Keys into _heroStats. Awake registers each stat row under one of these names, and
        /// showHeroStats and showStatsDiff look the rows up by the same strings.
        /// </summary>
        public const string DamageName = "BaseDamage";
        public const string HealthName = "BaseMaxHealth";
        public const string CritName = "BaseCritChance";
        public const string InitiativeName = "BaseInitiative";
        public const string WeightName = "Weight";

        /// <summary>
        /// Each dependency is reached through its instance property at the point of use, not stored
        /// during Awake.
        /// </summary>
        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
        private readonly LazyInjection<ITimer> _timer = new LazyInjection<ITimer>();
        private readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();
        private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private readonly LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
        private readonly LazyInjection<IHeroesLibrary> _heroesLibrary = new LazyInjection<IHeroesLibrary>();
        private readonly LazyInjection<IResourceManager> _resouceManager = new LazyInjection<IResourceManager>();
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private readonly LazyInjection<IHomeThreadHelper> _homeThreadHelper = new LazyInjection<IHomeThreadHelper>();
        private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel = new LazyInjection<IHeroCollectionModel>();
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        /// <summary>
        /// Root of the button area. In Update, a mouse click that hits a child of this transform
        /// does not reset the preview state.
        /// </summary>
        [SerializeField]
        private GameObject _buttonsActiveZone;

        /// <summary>
        /// Shown instead of the enhance pay elements when _enhanceNeedHeroLevel is not -1. Clicking
        /// it opens a tooltip with the required hero level.
        /// </summary>
        [SerializeField]
        private Button _enhanceLockedButton;
        [SerializeField]
        private Button _enhancePreviewButton;
        /// <summary>
        /// Pay elements get their required price in updateButtons and their success callbacks in
        /// initPaying.
        /// </summary>
        [SerializeField]
        private PayElement _enhancePayElement;
        [SerializeField]
        private PayElement _enhanceBattlePointsPayElement;
        /// <summary>
        /// While a skip price exists, _refreshSkipPriceTask re-reads this price on a repeating
        /// timer.
        /// </summary>
        [SerializeField]
        private PayElement _skipRecoverPayElement;

        [SerializeField]
        private Button _upgradePreviewButton;
        [SerializeField]
        private PayElement _upgradePayElement;

        [SerializeField]
        private Button _upgradeGearPreviewButton;
        [SerializeField]
        private PayElement _upgradeGearPayElement;

        /// <summary>
        /// toggleDescription always sets these two objects to opposite states, so only one is
        /// visible.
        /// </summary>
        [SerializeField]
        private GameObject _heroInfoGO;
        [SerializeField]
        private GameObject _descriptionGO;

        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private TMPro.TextMeshProUGUI faction;
        [SerializeField]
        private HeroStat _heroWeight;
        /// <summary>
        /// Template for the four base stat rows. Awake clones it with GUIUtils.dupe and then hides
        /// the template.
        /// </summary>
        [SerializeField]
        private HeroStat _statPrefab;
        [SerializeField]
        private HeroAbility _abilityPrefab;

        /// <summary>
        /// changeActiveTab keeps Selected on the tab held in _currentTab and clears it on the tab
        /// that was selected before.
        /// </summary>
        [SerializeField]
        private ButtonExtraImg _heroTab;
        [SerializeField]
        private ButtonExtraImg _gemsTab;
        [SerializeField]
        private ButtonExtraImg _bookTab;
        [SerializeField]
        private ButtonExtraImg _gearTab;

        /// <summary>
        /// Button groups for the hero and gear layouts. The gems and skillbooks layouts show
        /// neither group.
        /// </summary>
        [SerializeField]
        private GameObject _heroBtns;
        [SerializeField]
        private GameObject _gearBtns;

        [SerializeField]
        private Transform _heroLayout;
        [SerializeField]
        private Transform _gearLayout;
        [SerializeField]
        private Transform _gemsLayout;
        [SerializeField]
        private Transform _booksLayout;

        /// <summary>
        /// The "first" containers hold preview buttons and the "second" containers hold pay
        /// buttons. showPreviewButtons and showActiveButton switch between them.
        /// </summary>
        [SerializeField]
        private GameObject _buttonsHeroFirstContainer;
        [SerializeField]
        private GameObject _buttonsHeroSecondContainer;
        [SerializeField]
        private GameObject _buttonsGearFirstContainer;
        [SerializeField]
        private GameObject _buttonsGearSecondContainer;

        /// <summary>
        /// Awake reads indices 0 to 3 for the damage, health, crit and initiative icons, so the
        /// array needs at least four entries in that order.
        /// </summary>
        [SerializeField]
        private Sprite[] _statSprites;

        /// <summary>
        /// Localized templates that updateButtons formats with the string for the next enhancement
        /// level.
        /// </summary>
        [SerializeField]
        private Text _enhanceText;
        [SerializeField]
        private Text _enhanceBattlePointsText;
        [SerializeField]
        private Text _enhancePreviewText;

        [SerializeField]
        private Button _youtubeButton;
        /// <summary>
        /// Anchored Y applied to the YouTube button only on the show(GOHero) path. The player path
        /// leaves the button's position as it is.
        /// </summary>
        [SerializeField]
        private float _enemyYoutubeButtonPosY;

        /// <summary>
        /// Events raised after the matching pay action succeeds, but only when a handler is
        /// attached.
        /// </summary>
        public event Action onUpgrade;

        public event Action onEnhance;

        /// <summary>
        /// Receives the enhancement level to display. On an outside click this is the current
        /// level; the enhance preview button passes the incremented level.
        /// </summary>
        public event Action<int> onEnhancePreview;

        /// <summary>
        /// Invoked from the close button listener set in Awake, which first removes any listeners
        /// already on that button.
        /// </summary>
        public event Action onCloseButton;

        public override UIMode uiMode { get { return UIMode.None; } }

        /// <summary>
        /// Stat rows keyed by name and filled once in Awake. Dictionary.Add requires each name to
        /// be added only once.
        /// </summary>
        private readonly Dictionary<string, HeroStat> _heroStats = new Dictionary<string, HeroStat>();
        /// <summary>
        /// Slot views for each equipment layout. Gear views are created once for four slots and
        /// then reused. Gem views are destroyed and rebuilt on every load. Book views are only ever
        /// appended.
        /// </summary>
        private List<GearItem> _gearItems = new List<GearItem>();
        private List<GearItem> _gemsItems = new List<GearItem>();
        private List<GearItem> _bookItems = new List<GearItem>();

        /// <summary>
        /// Ability views are reused by index across heroes; refreshAbilityList grows or trims each
        /// list to match the data.
        /// </summary>
        private List<HeroAbility> _activeAbility = new List<HeroAbility>();
        private List<HeroAbility> _passiveAbility = new List<HeroAbility>();

        private GearItem _gearItemPrefab;

        /// <summary>
        /// -1 means enhancement is not blocked by hero level. Any other value is the hero level
        /// required, which the locked-button tooltip shows.
        /// </summary>
        private int _enhanceNeedHeroLevel;

        /// <summary>
        /// Scene raycasters captured once in Awake for the pointer test in Update. Raycasters added
        /// to the scene later are not part of that test.
        /// </summary>
        private List<BaseRaycaster> _raycasters;

        /// <summary>
        /// Repeating timer task that is non-null only while a skip price exists. OnDestroy removes
        /// it.
        /// </summary>
        private ITimerTask _refreshSkipPriceTask;

        /// <summary>
        /// _playerHero is null when a bare GOHero is shown. The load methods and button code branch
        /// on this to hide player-only tabs and actions.
        /// </summary>
        private PlayerHero _playerHero;
        private GOHero _goHero;

        /// <summary>
        /// Set from the "one_element_interactive_lock" event. While it is true, Update ignores
        /// clicks.
        /// </summary>
        private bool _isOnlyElementInteractive;
        /// <summary>
        /// Set by updateButtons. Update uses it to keep the upgrade pay element visible for a
        /// locked hero after an outside click.
        /// </summary>
        private bool _isHeroUpgradable;

        /// <summary>
        /// Overlay copy of the gear layout, made for the gear level-up animation in
        /// showGearFusingCopy.
        /// </summary>
        private Transform _gearLayoutCopy;
        private ButtonExtraImg _currentTab;
        private HeroInfoLayout _currentLayout;
        /// <summary>
        /// Enhancement level of a hero shown without player data; Update reports it through
        /// onEnhancePreview.
        /// </summary>
        private int _goHeroEnhanceLevel;

        protected override bool _allowAnimation { get { return false; } }

        protected override void Awake()
        {
            base.Awake();

            _raycasters = SceneUtils.objectsOfType<BaseRaycaster>();
            _gearItemPrefab = GearItem.prefab();

            _title.GetComponent<Button>().onClick.AddListener(toggleDescription);

            _descriptionGO.GetComponent<Button>().onClick.AddListener(toggleDescription);

            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(() =>
            {
                onCloseButton();
            });

            _descriptionGO.gameObject.SetActive(false);

            _statPrefab.gameObject.SetActive(false);

            // The initial tab is set directly because changeActiveTab would dereference the
            // still-null _currentTab to deselect it.
            _currentTab = _heroTab;
            _currentTab.Selected = true;
            _currentLayout = HeroInfoLayout.hero;

            // The weight row uses the serialized object itself, with attention colors and no icon.
            // The other four rows are clones of _statPrefab with icons taken in order from
            // _statSprites, and only the crit row passes the extra true flag.
            addStat(_heroWeight, WeightName).init(GUIConstant.ColorAttention, GUIConstant.ColorInfo, GUIConstant.ColorAttention, null);
            addStat(GUIUtils.dupe(_statPrefab), DamageName).init(Color.white, GUIConstant.ColorInfo, Color.white, _statSprites[0]);
            addStat(GUIUtils.dupe(_statPrefab), HealthName).init(Color.white, GUIConstant.ColorInfo, Color.white, _statSprites[1]);
            addStat(GUIUtils.dupe(_statPrefab), CritName).init(Color.white, GUIConstant.ColorInfo, Color.white, _statSprites[2], true);
            addStat(GUIUtils.dupe(_statPrefab), InitiativeName).init(Color.white, GUIConstant.ColorInfo, Color.white, _statSprites[3]);

            _abilityPrefab.gameObject.SetActive(false);

            _descriptionGO.SetActive(false);

            // OnDestroy removes this listener using the same delegate.
            _eventDispatcher.instance.addEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);

            // Button and pay listeners are attached only here. Later shows change only prices and
            // visibility.
            initButtons();

            initPaying();
        }

        /// <summary>
        /// Shows only the layout that matches the argument, plus the button group for the hero or
        /// gear layout, and records it as current. It also resets the button area to previews.
        /// Every tab switch and the outside-click path go through here.
        /// </summary>
        private void activateLayout(HeroInfoLayout layout)
        {
            _gearLayout.gameObject.SetActive(layout == HeroInfoLayout.gear);
            _gemsLayout.gameObject.SetActive(layout == HeroInfoLayout.gems);
            _booksLayout.gameObject.SetActive(layout == HeroInfoLayout.skillbooks);
            _heroLayout.gameObject.SetActive(layout == HeroInfoLayout.hero);

            _heroBtns.SetActive(layout == HeroInfoLayout.hero);
            _gearBtns.SetActive(layout == HeroInfoLayout.gear);

            _currentLayout = layout;
            showPreviewButtons();
        }

        private void Update()
        {
            if (_isOnlyElementInteractive)
            {
                return;
            }

            // Only a left-button press, on the frame it starts, triggers the reset below.
            if (Input.GetMouseButtonDown(0) == false)
            {
                return;
            }

            // True when a raycast hit under the pointer lies inside _buttonsActiveZone. This keeps
            // clicks on the preview or pay buttons themselves from undoing the preview they open.
            var isPointerOver = GUIUtils.isPointerOver(_raycasters, (go) => go.transform.IsChildOf(_buttonsActiveZone.transform));

            if (isPointerOver == false)
            {
                // Clears any preview comparison before choosing which buttons to restore.
                showStatsDiff();

                // For a locked but upgradable hero, the upgrade pay element stays the visible
                // action instead of the previews, matching what updateButtons set.
                if (_playerHero != null && _playerHero.isLocked() && _isHeroUpgradable)
                {
                    showActiveButton(_upgradePayElement);
                }
                else if (_playerHero != null && _playerHero.isHire())
                {
                    // A hired hero keeps its layout untouched, and onEnhancePreview is not called.
                    return;
                }
                else
                {
                    // activateLayout switches the first containers on. For a bare hero they are
                    // switched off again right after, because no actions apply to it.
                    activateLayout(_currentLayout);

                    if (_playerHero != null)
                    {
                        showPreviewButtons();
                    }
                    else
                    {
                        _buttonsHeroFirstContainer.gameObject.SetActive(false);
                        _buttonsGearFirstContainer.gameObject.SetActive(false);
                    }
                }

                // Reports the unpreviewed level. For example, a player hero at enhancement 3
                // reports 3 after its enhance preview had reported 4.
                onEnhancePreview(_playerHero != null ? _playerHero.enhancement : _goHeroEnhanceLevel);
            }
        }

        /// <summary>
        /// Stops the repeating price task and removes the event listener added in Awake before base
        /// teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            _timer.instance.remove(_refreshSkipPriceTask);
            _eventDispatcher.instance.removeEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);

            base.OnDestroy();
        }

        /// <summary>
        /// `before` is the hero state prior to a change. When it is given, stats animate from old
        /// to new values and newly equipped items play the Added animation instead of a plain
        /// display.
        /// </summary>
        public void show(PlayerHero after, PlayerHero before = null)
        {
            _playerHero = after;

            showInfo(_playerHero.goHero, before != null ? before.goHero : null);

            // Runs after showInfo, so its tab switch for locked heroes and its button visibility
            // override what showInfo's activateLayout set.
            updateButtons(_playerHero);

            changeYoutubeButton(_playerHero.goHero.HeroName, _playerHero.goHero.YoutubeId, false);

            // The window itself becomes visible one frame later through showCoroutine.
            _homeThreadHelper.instance.executeCoroutine(showCoroutine());
        }

        /// <summary>
        /// Shows a hero definition with no player data. _playerHero is cleared first because
        /// showInfo and the loaders test it to hide tabs and gear, and this path offers no action
        /// buttons.
        /// </summary>
        public void show(GOHero hero)
        {
            _playerHero = null;

            _goHeroEnhanceLevel = hero.EnhanceLevel;

            showInfo(hero);

            // true moves the YouTube button to _enemyYoutubeButtonPosY.
            changeYoutubeButton(hero.HeroName, hero.YoutubeId, true);

            _buttonsHeroFirstContainer.gameObject.SetActive(false);
            _buttonsGearFirstContainer.gameObject.SetActive(false);

            _homeThreadHelper.instance.executeCoroutine(showCoroutine());
        }

        /// <summary>
        /// Swaps between the description panel and the hero info panel. Awake wires it to both the
        /// title and the description panel, so a click on either toggles back. Afterwards it
        /// broadcasts "otherui_refreshed".
        /// </summary>
        public void toggleDescription()
        {
            var desriptionShow = !_descriptionGO.activeSelf;

            _descriptionGO.SetActive(desriptionShow);
            _heroInfoGO.SetActive(!desriptionShow);

            _eventDispatcher.instance.executeEvent("otherui_refreshed", string.Empty);
        }

        /// <summary>
        /// Waits one frame before base.show() and TryReady(), so the content the caller set
        /// synchronously is already in place when the window appears.
        /// </summary>
        private IEnumerator showCoroutine()
        {
            yield return null;

            base.show();

            TryReady();
        }

        /// <summary>
        /// Stats and abilities come from `after`. The gear, gem and book loaders may hide all tabs
        /// or fall back to the hero tab. activateLayout at the end then reapplies the current
        /// layout, except for hired heroes, whose layouts stay as the loaders left them.
        /// </summary>
        private void showInfo(GOHero after, GOHero before = null)
        {
            _goHero = after;

            loadHeroInfo(after);

            showHeroStats(after, before);
            loadHeroAbilities(after);

            loadHeroGear(after, before);
            loadHeroGems(after, before);
            loadHeroBooks(after, before);

            if (_playerHero != null &&_playerHero.isHire())
            {
                return;
            }

            activateLayout(_currentLayout);
        }

        private void updateButtons(PlayerHero hero)
        {
            // Prices are assigned on every show, including for buttons that end up hidden.
            _enhancePayElement.required = hero.goHero.EnhancePremiumPrice;
            _enhanceBattlePointsPayElement.required = hero.goHero.EnhanceBattlePointsPrice;

            _upgradePayElement.required = hero.goHero.UpgradePrice;
            _upgradeGearPayElement.required = hero.goHero.UpgradeGearPrice;

            // All pay elements and the locked button start hidden. showActiveButton reveals only
            // the ones a preview or the hero's state calls for.
            _enhancePayElement.gameObject.SetActive(false);
            _upgradePayElement.gameObject.SetActive(false);
            _upgradeGearPayElement.gameObject.SetActive(false);
            _enhanceBattlePointsPayElement.gameObject.SetActive(false);
            _enhanceLockedButton.gameObject.SetActive(false);

            // Level 0 (hero.l) is treated as not yet unlocked. The upgrade pay element then reads
            // "unlock", and the upgrade preview button below stays hidden.
            localization.translate(hero.l == 0 ? "unlock" : "upgrade", _upgradePayElement.buyText);

            bool canUpgrade;
            bool enhanced;
            bool skipRecover;
            // One model call yields four results: whether the hero can be upgraded, whether
            // enhancement is available, the hero level needed for enhancement (stored in the
            // field) and whether recovery can be skipped.
            _heroCollectionModel.instance.heroChangeable(hero, out canUpgrade, out enhanced, out _enhanceNeedHeroLevel, out skipRecover);

            _isHeroUpgradable = canUpgrade;

            _upgradePreviewButton.gameObject.SetActive(hero.l != 0 && canUpgrade);

            _upgradePayElement.elementName.changeBase(hero.l == 0 ? "Unlock" : "Upgrade");

            // The enhance preview appears when enhancement is available or is blocked only by hero
            // level. It never appears for level-0 or hired heroes.
            _enhancePreviewButton.gameObject.SetActive((enhanced || _enhanceNeedHeroLevel > -1) && hero.level > 0 && !hero.isHire());

            _skipRecoverPayElement.gameObject.SetActive(skipRecover);

            // Labels name the next enhancement; for example, enhanceLevel 2 formats the string for
            // level 3.
            var nextEnhanceLevel = hero.getEnhanceLevelString(hero.enhanceLevel + 1);
            localization.translate(_enhanceText).format(nextEnhanceLevel);
            localization.translate(_enhanceBattlePointsText).format(nextEnhanceLevel);
            localization.translate(_enhancePreviewText).format(nextEnhanceLevel);

            // Also starts or stops the repeating refresh task, depending on whether a skip price
            // exists.
            refreshSkipRecoveryPrice();

            // Locked heroes get no equipment tabs, so the view is forced back to the hero tab.
            if (hero.isLocked())
            {
                changeActiveTab(_heroTab, HeroInfoLayout.hero);
            }

            // A locked hero that can be upgraded goes straight to the pay button rather than to a
            // preview.
            if (hero.isLocked() && canUpgrade)
            {
                showActiveButton(_upgradePayElement);
            }
            else
            {
                showPreviewButtons();
            }

            // loadHeroGear runs the same fuse check to set the gear tab's notification.
            var isGearUpgradable = _gearModel.instance.canFuse(hero.goHero.GearLevel, _gearModel.instance.wrapHeroGear(hero.goHero));
            _upgradeGearPreviewButton.gameObject.SetActive(isGearUpgradable);

            _eventDispatcher.instance.executeEvent("otherui_refreshed", string.Empty);
        }

        /// <summary>
        /// Shows only the given buttons among the children of both second containers and switches
        /// both first containers off; with no arguments, every pay button is hidden. Both
        /// containers are scanned, so a button can live under either one.
        /// </summary>
        private void showActiveButton(Component activeButtonOne = null, Component activeButtonTwo = null)
        {
            foreach (Transform button in _buttonsHeroSecondContainer.transform)
            {
                var show = activeButtonOne != null && button == activeButtonOne.transform || activeButtonTwo != null && button == activeButtonTwo.transform;
                button.gameObject.SetActive(show);
            }

            _buttonsHeroFirstContainer.SetActive(false);
            _buttonsHeroSecondContainer.SetActive(true);

            foreach (Transform button in _buttonsGearSecondContainer.transform)
            {
                var show = activeButtonOne != null && button == activeButtonOne.transform || activeButtonTwo != null && button == activeButtonTwo.transform;
                button.gameObject.SetActive(show);
            }

            _buttonsGearFirstContainer.SetActive(false);
            _buttonsGearSecondContainer.SetActive(true);

            // With the shop_lock flag set, the premium enhance element stays hidden even when
            // requested, leaving only the battle points option.
            if(_playerState.instance.state.getGlobalFlag(GlobalFlags.shop_lock))
            {
                _enhancePayElement.gameObject.SetActive(false);
            }
        }

        private void showPreviewButtons()
        {
            _buttonsHeroFirstContainer.SetActive(true);
            _buttonsHeroSecondContainer.SetActive(false);

            _buttonsGearFirstContainer.SetActive(true);
            _buttonsGearSecondContainer.SetActive(false);

            // Stops the pulse that the gear upgrade preview starts on every slot.
            _gearItems.executeForAll(item => item.stopPulse());
            _gemsItems.executeForAll(item => item.stopPulse());
            _bookItems.executeForAll(item => item.stopPulse());
        }

        /// <summary>
        /// The parameter lets this method serve as the timer callback as well as a direct call. It
        /// does nothing for a bare hero.
        /// </summary>
        private void refreshSkipRecoveryPrice(ITimerTask dummy = null)
        {
            if(_playerHero == null)
            {
                return;
            }

            // A null price means skipping is free. The repeating task is then stopped and the
            // label switches to "skip_free".
            RecompenseHelper price = _heroCollectionModel.instance.skipRecoverPrice(_playerHero);

            _skipRecoverPayElement.required = price;

            if (price == null)
            {
                _timer.instance.remove(_refreshSkipPriceTask);
                _refreshSkipPriceTask = null;

                localization.translate("skip_free", _skipRecoverPayElement.buyText);
            }
            else
            {
                if (_refreshSkipPriceTask == null)
                {
                    // Created once, with interval 1000 and the repeat flag set, calling this
                    // method again. The null check prevents stacking several tasks.
                    _refreshSkipPriceTask = _timer.instance.create(1000, true, refreshSkipRecoveryPrice);
                }

                localization.translate("skip", _skipRecoverPayElement.buyText);
            }
        }

        #region header

        /// <summary>
        /// Name, description and faction text come from localization, falling back to the key when
        /// no translation exists.
        /// </summary>
        private void loadHeroInfo(GOHero goHero)
        {
            _description.text = _localization.instance.localizedOrKey(LocPath.Hero.Description(goHero.HeroName));
            _title.text = _localization.instance.localizedOrKey(LocPath.Hero.Name(goHero.HeroName));
            faction.text = _localization.instance.localizedOrKey(LocPath.Hero.Faction(goHero.Faction));

            faction.color = GUIConstant.factionColor(goHero.Faction);
            // The faction label gets a HeroAbility component, added if absent, whose popup shows
            // the hero's "faction_damage_bonus" ability. Find yields null when the hero has no
            // such ability, and that value is passed on as is.
            var ability = SceneUtils.getOrAddComponent<HeroAbility>(faction.gameObject);

            var abilityData = goHero.HeroAbilities.Find((heroAbility) => heroAbility.AbilityName == "faction_damage_bonus");
            ability.attachPopup(abilityData, goHero);
        }

        private void changeYoutubeButton(string heroId, string heroYoutubeId, bool isEnemy)
        {
            if (isEnemy)
            {
                RectTransform rt = _youtubeButton.GetComponent<RectTransform>();
                Vector2 pos = rt.anchoredPosition;
                pos.y = _enemyYoutubeButtonPosY;
                rt.anchoredPosition = pos;
            }

            // The button is hidden when the hero has no video id.
            _youtubeButton.gameObject.SetActive(!String.IsNullOrEmpty(heroYoutubeId));

            // Listeners are replaced so that each show binds the current hero. A click plays the
            // video only if a Youtube object exists in the scene, but it always sends the stat
            // event.
            _youtubeButton.onClick.RemoveAllListeners();
            _youtubeButton.onClick.AddListener(() =>
            {
                Youtube youtube = GameObject.FindObjectOfType<Youtube>();
                if (youtube != null)
                {
                    youtube.playYoutube(heroYoutubeId);
                }
                sendStatOnYoutube(heroId);
            });
        }
        #endregion

        #region stat

        private static string statIconPath(string statName)
        {
            return GUIConstant.spritePathResources("StatIcons", statName);
        }

        /// <summary>
        /// Prefixes the ability name with "icon_" under the SpecialIcons folder; for example,
        /// "rage" resolves to "icon_rage".
        /// </summary>
        private static string abilityIconPath(string abilityName)
        {
            return GUIConstant.spritePathResources("SpecialIcons", string.Format("icon_{0}", abilityName));
        }

        /// <summary>
        /// Has two modes. With no `before` hero, running animations stop and each bar is drawn
        /// against a scale. With `before`, each bar animates from the old value to the new one.
        /// </summary>
        private void showHeroStats(GOHero after, GOHero before = null)
        {
            if (before == null)
            {
                foreach (var heroStat in _heroStats)
                {
                    heroStat.Value.stopAnimation();
                }
            }

            showStatsDiff();

            if (before == null)
            {
                // Scale bounds widen to include the hero itself, then are multiplied by the client
                // coefficients. For example, damage with minimum 50, maximum 200, hero 40 and
                // coefficients 0.9 and 1.1 gives min(40,50)*0.9 = 36 to max(40,200)*1.1 = 220.
                var compareParam = _heroCollectionModel.instance.minimumParams;
                var maxParams = _heroCollectionModel.instance.maximumParams;

                var minCoef = _heroesLibrary.instance.clientMinCoef;
                var maxCoef = _heroesLibrary.instance.clientMaxCoef;

                var minDamageValue = Math.Min(after.BaseDamage, compareParam.d);
                var maxDamageValue = Math.Max(after.BaseDamage, maxParams.d);
                var minHpValue = Math.Min(after.BaseMaxHealth, compareParam.hp);
                var maxHpValue = Math.Max(after.BaseMaxHealth, maxParams.hp);
                var minCritValue = Math.Min(after.BaseCritChance, compareParam.crit);
                var maxCritValue = Math.Max(after.BaseCritChance, maxParams.crit);
                var minInitValue = Math.Min(after.BaseInitiative, compareParam.pr);
                var maxInitValue = Math.Max(after.BaseInitiative, maxParams.pr);

                // Weight is shown as a value with no scale.
                _heroStats[WeightName].showStat(after.Weight);

                _heroStats[DamageName].showStat(after.BaseDamage, minDamageValue * minCoef, maxDamageValue * maxCoef);
                _heroStats[HealthName].showStat(after.BaseMaxHealth, minHpValue * minCoef, maxHpValue * maxCoef);
                _heroStats[CritName].showStat(after.BaseCritChance, minCritValue * minCoef, maxCritValue * maxCoef);
                _heroStats[InitiativeName].showStat(after.BaseInitiative, minInitValue * minCoef, maxInitValue * maxCoef);
            }
            else
            {
                _heroStats[WeightName].showChange(before.Weight, after.Weight);

                _heroStats[DamageName].showChange(before.BaseDamage, after.BaseDamage);
                _heroStats[HealthName].showChange(before.BaseMaxHealth, after.BaseMaxHealth);
                _heroStats[CritName].showChange(before.BaseCritChance, after.BaseCritChance);
                _heroStats[InitiativeName].showChange(before.BaseInitiative, after.BaseInitiative);
            }
        }

        /// <summary>
        /// With null, comparison markers are hidden on every row. With a hero, its values appear as
        /// comparison marks, which is how the enhance and upgrade previews display their result.
        /// </summary>
        private void showStatsDiff(GOHero compare = null)
        {
            if (compare == null)
            {
                foreach (var heroStat in _heroStats)
                {
                    heroStat.Value.hideCompare();
                }
            }
            else
            {
                _heroStats[WeightName].showCompare(compare.Weight);

                _heroStats[DamageName].showCompare(compare.BaseDamage);
                _heroStats[HealthName].showCompare(compare.BaseMaxHealth);
                _heroStats[CritName].showCompare(compare.BaseCritChance);
                _heroStats[InitiativeName].showCompare(compare.BaseInitiative);
            }
        }

        /// <summary>
        /// Hides the comparison, attaches the stat's popup, suffixes the object name with the stat
        /// name, activates the row and registers it. It returns the row so Awake can chain init.
        /// </summary>
        private HeroStat addStat(HeroStat stat, string statName)
        {
            stat.hideCompare();
            stat.attachPopup(statName);
            stat.name = string.Format("{0}_{1}", stat.name, statName);
            stat.gameObject.SetActive(true);
            _heroStats.Add(statName, stat);

            return stat;
        }

        #endregion

        #region equipment

        /// <summary>
        /// Destroys immediately, from the end of the list. This ensures the slot holders have no
        /// GearItem child when refreshGear runs right after in the same frame; a deferred Destroy
        /// would leave the old items for GetComponentInChildren to find.
        /// </summary>
        private void clearElements(List<GearItem> items)
        {
            for (var g = items.Count - 1; g >= 0; g--)
            {
                DestroyImmediate(items[g].gameObject);
                
            }

            items.Clear();
        }

        // Returns new preview objects
        private List<GearItem> refreshGear(Transform layout, int count)
        {
            var returnValue = new List<GearItem>();
            
            // Each new view is a clone of the GearItem prefab placed under the slot holder. The
            // holder's LifecycleWatcher is added if missing and then disabled.
            Func<Transform, GearItem> createItem = (parent) =>
            {
                var item = GUIUtils.dupe(_gearItemPrefab);
                GUIUtils.defaults(item, parent);
                item.initAnimation();

                var watcher = parent.gameObject.getOrAddComponent<LifecycleWatcher>();
                watcher.enabled = false;

                return item;
            };

            // The layout must have child slot holders named "1" up to count.
            for (var g = 0; g < count; g++)
            {
                var greeIndex = (g + 1).ToString();

                var slotHolder = layout.Find(greeIndex);

                // Slots that already hold a view are skipped, so only new views are returned. For
                // example, with four slots and views already in 1 and 2, the list holds two items.
                var item = slotHolder.GetComponentInChildren<GearItem>();

                if (item == null)
                {
                    returnValue.Add(createItem(slotHolder));
                }
            }

            return returnValue;
        }

        #endregion

        #region abilities

        private void loadHeroAbilities(GOHero goHero)
        {
            // Splits abilities by type, keeping their order; each type fills its own reused view
            // list.
            var activeAbilities = goHero.HeroAbilities.FindAll((a) => a.AbilityType == AbilityType.Active);
            var passiveAbilities = goHero.HeroAbilities.FindAll((a) => a.AbilityType == AbilityType.Passive);

            refreshAbilityList(_activeAbility, activeAbilities, goHero, AbilityType.Active);
            refreshAbilityList(_passiveAbility, passiveAbilities, goHero, AbilityType.Passive);
        }

        /// <summary>
        /// Clones the prefab whenever there are more data entries than views, updates each view by
        /// index, then destroys surplus views from the end. For example, with 3 views and 1
        /// ability, views 2 and 1 are destroyed and one remains.
        /// </summary>
        private void refreshAbilityList(List<HeroAbility> abilities, List<GOHeroAbility> data, GOHero goHero, AbilityType type)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (abilities.Count <= i)
                {
                    abilities.Add(GUIUtils.dupe(_abilityPrefab));
                }

                // The popup data is the ability together with its hero, passed as an object array.
                refreshAbility(abilities[i], data[i].AbilityName, new object[] {data[i], goHero}, type, data[i].IsExtraAbility);
            }

            if (abilities.Count > data.Count)
            {
                for (int i = abilities.Count - 1; i >= data.Count; i--)
                {
                    var item = abilities[i];
                    abilities.Remove(item);
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// The icon is loaded from resources by ability name. Extra abilities take the extra color
        /// whatever their type; other abilities take the active or passive color.
        /// </summary>
        private void refreshAbility(HeroAbility ability, string abilityName, object data, AbilityType abilityType, bool extraAbility)
        {
            var iconPath = abilityIconPath(abilityName);
            var icon = _resouceManager.instance.getResource<Sprite>(iconPath);

            Color color;

            if (extraAbility)
            {
                color = GUIConstant.settings.abilityColors.extraSpecialColor;
            }
            else
            {
                color = abilityType == AbilityType.Active
                    ? GUIConstant.settings.abilityColors.activeSpecialColor
                    : GUIConstant.settings.abilityColors.passiveSpecialColor;
            }

            ability.showAbility(icon, abilityName, color, extraAbility);
            ability.attachPopup(data);
            ability.name = string.Format("Ability(Clone)_{0}", abilityType);
            ability.gameObject.SetActive(true);
        }

        #endregion

        #region layouts

        private void loadHeroGear(GOHero after, GOHero before = null)
        {
            // A fresh show, a different hero or a hired hero discards the old fusing overlay and
            // hides all tabs and layouts. The steps below turn back on only what applies.
            if (before == null || !String.Equals(before.HeroName, after.HeroName) || (_playerHero != null && _playerHero.isHire()))
            {
                SceneUtils.disableDestroy(_gearLayoutCopy);

                deactivateAllTabs();
            }

            // Bare and locked heroes show no gear and no gear upgrade button.
            if (_playerHero == null || _playerHero.isLocked())
            {
                deactivateAllTabs();

                _upgradeGearPreviewButton.gameObject.SetActive(false);
                return;
            }

            // Slot count can't change without pocket upgrade (player level up) so refreshing existent object is safe
            if (_gearItems.Count == 0)
            {
                // The four gear slots are created once and afterwards only updated.
                _gearItems = refreshGear(_gearLayout, 4);
            }

            // A preview happens when the same hero's gear level rose, for example from 2 to 3. The
            // old layout is then copied beneath the live one, and the live items play Appeared.
            var preview = before != null && before.HeroName == after.HeroName && before.GearLevel < after.GearLevel;

            if (preview)
            {
                showGearFusingCopy(after.GearLevel);
            }

            var gearWrappersAll = _gearModel.instance.wrapHeroGear(after);

            setGearData(after, before, _gearItems, gearWrappersAll);

            if (preview)
            {
                _gearLayout
                    .GetComponentsInChildren<GearItem>()
                    .executeForAll(item => item.play(GearItem.Animation.Appeared));
            }
            
            var anyCanBeUpgraded = _gearModel.instance.canFuse(after.GearLevel, gearWrappersAll);

            _gearTab.gameObject.SetActive(true);
            // The notification shows when any item is craftable now or obtained, or when fusing is
            // possible.
            _gearTab.setNotif(gearWrappersAll.Any((x) => x.status == GearStatus.CraftableNow || x.status == GearStatus.Obtained) || anyCanBeUpgraded);

            // The gear layout is shown only if gear is the current layout.
            _gearLayout.gameObject.SetActive(_currentLayout == HeroInfoLayout.gear);
        }

        // копия слоя снаряжения с прежними предметами (уровня gearLevel - 1) под слоем, где появляются новые; убирается при смене героя
        private void showGearFusingCopy(int gearLevel)
        {
            SceneUtils.disableDestroy(_gearLayoutCopy);
            _gearLayoutCopy = Instantiate(_gearLayout, _gearLayout.parent);
            _gearLayoutCopy.name = _gearLayout.name + "_" + (gearLevel - 1);
            _gearLayoutCopy.SetSiblingIndex(_gearLayout.GetSiblingIndex());
        }

        private void loadHeroGems(GOHero after, GOHero before = null)
        {
            if (_playerHero == null || _playerHero.isLocked() || (_playerHero != null && _playerHero.isHire()))
            {
                deactivateAllTabs();
                return;
            }

            var gearWrappers = _gearModel.instance.wrapHeroGems(after);

            // With no gem slots the tab is hidden, and if it was open the view falls back to the
            // hero tab.
            if (gearWrappers.Count == 0)
            {
                _gemsTab.gameObject.SetActive(false);

                if (_currentTab == _gemsTab)
                {
                    changeActiveTab(_heroTab, HeroInfoLayout.hero);
                }

                return;
            }

            // Unlike gear and books, gem views are rebuilt on every load, so their count always
            // matches the data.
            clearElements(_gemsItems);

           _gemsItems = refreshGear(_gemsLayout, gearWrappers.Count);

            setGearData(after, before, _gemsItems, gearWrappers);
            
            _gemsTab.gameObject.SetActive(true);
            _gemsTab.setNotif(gearWrappers.Any((x) => x.status == GearStatus.CraftableNow || x.status == GearStatus.Obtained));

            _gemsLayout.gameObject.SetActive(_currentLayout == HeroInfoLayout.gems);
        }

        private void loadHeroBooks(GOHero after, GOHero before = null)
        {
            if (_playerHero == null || _playerHero.isLocked() || (_playerHero != null && _playerHero.isHire()))
            {
                deactivateAllTabs();
                return;
            }

            var gearWrappers = _gearModel.instance.wrapHeroSkillBooks(after);

            if (gearWrappers.Count == 0)
            {
                _bookTab.gameObject.SetActive(false);

                if (_currentTab == _bookTab)
                {
                    changeActiveTab(_heroTab, HeroInfoLayout.hero);
                }

                return;
            }

            // Slot count can't change without pocket upgrade (player level up) so refreshing existent object is safe
            if (_bookItems.Count == 0 || _bookItems.Count < gearWrappers.Count)
            {
                _bookItems.AddRange(refreshGear(_booksLayout, gearWrappers.Count));
            }

            setGearData(after, before, _bookItems, gearWrappers);
            
            _bookTab.gameObject.SetActive(true);
            _bookTab.setNotif(gearWrappers.Any((x) => x.status == GearStatus.CraftableNow || x.status == GearStatus.Obtained));

            _booksLayout.gameObject.SetActive(_currentLayout == HeroInfoLayout.skillbooks);
        }

        /// <summary>
        /// Binds each view to the wrapper at the same index. A view with no data at its index is
        /// logged and left unchanged.
        /// </summary>
        private void setGearData(GOHero after, GOHero before, List<GearItem> items, List<GearWrapper> gearData)
        {
            for (var g = 0; g < items.Count; g++)
            {
                if (gearData.Count - 1 < g)
                {
                    _log.instance.LogError(LogTag, "no data for gear slot " + g);
                    continue;
                }

                var item = items[g];
                var data = gearData[g];

                // The lambda captures this iteration's wrapper, so each slot opens its own item.
                item.onClick = () => showGearWindow(data);

                item.update(data, false);

                // With both states given, it compares equip flags in the list that matches the
                // item's type. For other types both lists stay empty, so nothing plays.
                if (before != null && after != null)
                {
                    var beforeList = new List<GearData>();
                    var afterList = new List<GearData>();

                    switch (data.template.type)
                    {
                        case GOInventoryType.gear_item:
                            beforeList = before.Gear;
                            afterList = after.Gear;
                            break;

                        case GOInventoryType.gear_gem:
                            beforeList = before.Gems;
                            afterList = after.Gems;
                            break;

                        case GOInventoryType.gear_skillbook:
                            beforeList = before.Skillbooks;
                            afterList = after.Skillbooks;
                            break;
                    }

                    if (data.id != null && wasAdded(beforeList, afterList, data.id))
                    {
                        AudioHelper.playGUISounds("equip_item");
                        item.play(GearItem.Animation.Added);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the item is equipped (1) after and was missing or unequipped (0)
        /// before. For example, 0 then 1 gives true, while 1 then 1 gives false. A null `before`
        /// list gives false.
        /// </summary>
        private bool wasAdded(List<GearData> before, List<GearData> after, string itemId)
        {
            if (before == null)
            {
                return false;
            }

            var itemBefore = before.Find(item => item.item_id == itemId);
            var itemAfter = after.Find(item => item.item_id == itemId);

            return itemAfter != null && (itemBefore == null || itemBefore.equipped == 0) && itemAfter.equipped == 1;
        }

        /// <summary>
        /// Updates the selection highlight only when the tab changes, but always reactivates the
        /// layout, which also resets the buttons to previews.
        /// </summary>
        private void changeActiveTab(ButtonExtraImg tab, HeroInfoLayout layout)
        {
            if (_currentTab != tab)
            {
                _currentTab.Selected = false;
                _currentTab = tab;
                _currentTab.Selected = true;
            }

            activateLayout(layout);
        }

        /// <summary>
        /// Hides every layout and the three equipment tabs, but not the hero tab. The loaders then
        /// re-enable whatever applies.
        /// </summary>
        private void deactivateAllTabs()
        {
            _gearLayout.gameObject.SetActive(false);
            _gemsLayout.gameObject.SetActive(false);
            _booksLayout.gameObject.SetActive(false);
            _heroLayout.gameObject.SetActive(false);

            _gearTab.gameObject.SetActive(false);
            _bookTab.gameObject.SetActive(false);
            _gemsTab.gameObject.SetActive(false);
        }

        #endregion

        #region GUI

        private void initButtons()
        {
            _enhancePreviewButton.onClick.AddListener(() =>
            {
                // The preview works on a copy, leaving the real hero unchanged. The copy with
                // enhancement + 1 goes through the hero factory to obtain stats for the
                // comparison.
                var preview = _playerHero.copy();
                preview.enhancement += 1;

                showStatsDiff(_goHeroFactory.instance.getHero(preview.id, preview));
                onEnhancePreview(preview.enhancement);
                // -1 means no hero-level block, so both pay options are shown; otherwise the
                // locked button is shown.
                if (_enhanceNeedHeroLevel == -1)
                {
                    showActiveButton(_enhancePayElement, _enhanceBattlePointsPayElement);
                }
                else
                {
                    showActiveButton(_enhanceLockedButton);
                }
                TryReady();
            });

            _upgradePreviewButton.onClick.AddListener(() =>
            {
                // The upgrade preview raises the level by one, while onEnhancePreview still
                // receives the unchanged enhancement.
                var preview = _playerHero.copy();
                preview.l += 1;

                showStatsDiff(_goHeroFactory.instance.getHero(preview.id, preview));
                onEnhancePreview(preview.enhancement);
                showActiveButton(_upgradePayElement);
                TryReady();
            });

            _enhanceLockedButton.onClick.AddListener(() =>
            {
                // The tooltip shows the next enhancement level string and the required hero level.
                var settings = new Tooltip.Settings(_enhanceLockedButton.gameObject, "enhance_level_lock", null, _playerHero.getEnhanceLevelString(_playerHero.enhanceLevel + 1), _enhanceNeedHeroLevel.ToString());
                var tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(_enhanceLockedButton.transform);
                tooltip.show(settings);
            });

            _upgradeGearPreviewButton.onClick.AddListener(() =>
            {
                // Pulses every gear slot to mark what fusing affects; showPreviewButtons stops the
                // pulse.
                _gearItems.executeForAll(item => item.play(GearItem.Animation.Pulse));
                showActiveButton(_upgradeGearPayElement);
            });

            // Tab clicks toggle: clicking the equipment tab that is already open returns to the
            // hero tab.
            _gearTab.onClick += () =>
            {
                if (_currentTab == _gearTab)
                {
                    changeActiveTab(_heroTab, HeroInfoLayout.hero);
                }
                else
                {
                    changeActiveTab(_gearTab, HeroInfoLayout.gear);
                }
            };

            _gemsTab.onClick += () =>
            {
                if (_currentTab == _gemsTab)
                {
                    changeActiveTab(_heroTab, HeroInfoLayout.hero);
                }
                else
                {
                    changeActiveTab(_gemsTab, HeroInfoLayout.gems);
                }
            };

            _bookTab.onClick += () =>
            {
                if (_currentTab == _bookTab)
                {
                    changeActiveTab(_heroTab, HeroInfoLayout.hero);
                }
                else
                {
                    changeActiveTab(_bookTab, HeroInfoLayout.skillbooks);
                }
            };
        }

        private void initPaying()
        {
            // These run after the pay element's own check succeeds, and each calls the model with
            // the hero id. Enhancement is paid with premium currency here and with battle points
            // below.
            _enhancePayElement.onClickedCheckSuccess = () =>
            {
                _heroCollectionModel.instance.enhance(_playerHero.id, Recompense.premium);

                if (onEnhance != null)
                {
                    onEnhance();
                }
            };

            _enhanceBattlePointsPayElement.onClickedCheckSuccess = () =>
            {
                _heroCollectionModel.instance.enhance(_playerHero.id, Recompense.battle_points);

                if (onEnhance != null)
                {
                    onEnhance();
                }
            };

            // Skipping recovery and fusing gear raise no window event.
            _skipRecoverPayElement.onClickedCheckSuccess = () =>
            {
                _heroCollectionModel.instance.skipRecover(_playerHero.id);
            };

            _upgradePayElement.onClickedCheckSuccess = () =>
            {
                _heroCollectionModel.instance.upgrade(_playerHero.id);

                if (onUpgrade != null)
                {
                    onUpgrade();
                }
            };

            _upgradeGearPayElement.onClickedCheckSuccess = () =>
            {
                _gearModel.instance.heroFuse(_playerHero.id);
            };
        }

        /// <summary>
        /// An empty slot (null id) opens the inventory for the slot's item type and slot index. A
        /// filled slot opens that item directly.
        /// </summary>
        private void showGearWindow(GearWrapper data)
        {
            var window = guiManager.instance.loadWindow<GearWindow>();
            window.init(_playerHero);
            if (data.id == null)
            {
                window.showInventory(data.template.type, data.slot, GearMode.item);
            }
            else
            {
                window.inventoryMode = GearMode.item;
                window.show(data, true);
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Reloads gear for the current hero without a `before` state, so no Added animations play.
        /// </summary>
        private void onGearInventoryChanged()
        {
            loadHeroGear(_goHero);
        }

        /// <summary>
        /// The payload must be a bool; the cast throws for any other type.
        /// </summary>
        private void onlyElementInteractiveEvent(object value)
        {
            _isOnlyElementInteractive = (bool)value;
        }

        /// <summary>
        /// Sends a client_ui stat event with reason "youtube" and the hero id as custom fields.
        /// </summary>
        private void sendStatOnYoutube(string heroId)
        {
            var youtubeStat = new StatEvent(StatEventType.client_ui, new List<EventField>());
            youtubeStat.customFields.Add( new EventField("reason",EventFieldType.td16,"youtube"));
            youtubeStat.customFields.Add(new EventField("hero",EventFieldType.td16, heroId));

            TheGame.ioc.getClass<IStat>().sendEvent(youtubeStat,StatFieldsName.FieldGroups.client_ui);
        }
        #endregion
    }
}
