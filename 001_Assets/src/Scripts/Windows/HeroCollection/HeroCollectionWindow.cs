/*
 * Shows the player's heroes in a vertical carousel split across three tabs (Collected, Locked,
 * Mercs), each fed by an ItemsListViewEventModel passed in through init. Model events drive the
 * view: onRefresh rebuilds the carousel only when the current tab's hero list has changed,
 * onRefreshed plays an upgrade animation on the matching portrait before swapping its data into
 * the carousel, and onRemoving fades a portrait out before rebuilding. Clicking a portrait freezes
 * the scroller, darkens the other portraits and opens a context menu, whose info action opens a
 * hero info screen over a copy of the current list. init must run before any content update,
 * because the tab filter, updateScrollContent and OnDestroy all read the three models. Nothing is
 * drawn until the tab panel has raised its first selection.
 */
using Core;
using Data.GameObjects;
using Game;
using Game.Stat;
using GameGUI;
using GameGUI.Animations;
using GameGUI.Carousel;
using GameGUI.ListView;
using GameGUI.Notification;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Common;
using Game.Store;
using GameGUI.Sorting;
using GameGUI.Widgets;
using GameGUI.Windows.Gear;
using Platform;

namespace GameGUI.Windows.HeroCollection
{
    /// <summary>
    /// Passed to every Carousel it builds as the item factory, so portraits come from Create and
    /// are tracked in _contentItems for later rebuilds and sibling refreshes.
    /// </summary>
    public class HeroCollectionWindow : BulkyWindow, ICarouselFactory<PlayerHero>
    {
        [SerializeField] private Image _collectionWeightIcon;
        [SerializeField] private Text _collectionWeightText;
        [SerializeField] private Button _getNewHeroesButton;
        [SerializeField] private Button _inventoryButton;
        [SerializeField] private Button _inventoryLockButton;
        [SerializeField] private HeroPortraitContextMenu portraitContextMenu;
        [SerializeField] private Button _gemsButton;
        [SerializeField] private CarouselVerticalScroller _scrollRect;
        [SerializeField] private HeroCollectionCarouselHeroPortrait _heroPortraitPrefab;

        /// <summary>
        /// Holds every portrait made by Create; all of them are destroyed and the list cleared
        /// whenever updateScrollContent detects a changed hero list.
        /// </summary>
        private List<HeroCollectionCarouselHeroPortrait> _contentItems = new List<HeroCollectionCarouselHeroPortrait>();
        private readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private readonly LazyInjection<IGUIManager> guiManager = new LazyInjection<IGUIManager>();
        /// <summary>
        /// Snapshot of the list last given to the carousel; comparing against it lets a model
        /// refresh with unchanged content skip the costly rebuild.
        /// </summary>
        private List<PlayerHero> _prevList = new List<PlayerHero>();

        private Carousel<PlayerHero> _carousel;

        public TabPanel<Tabs> tabsPanel { get; private set; }

        /// <summary>
        /// Stays false until tabsPanel raises onSelected; until then updateScrollContent returns at
        /// once.
        /// </summary>
        private bool _tabSelected;
        /// <summary>
        /// Last weight displayed; zero means nothing has been shown yet, so the first value is
        /// written directly instead of counted up.
        /// </summary>
        private int _lastWeight;

        public HeroCollectionWindow()
        {
        }

        /// <summary>
        /// Write-only switch for showing or hiding the get-new-heroes button.
        /// </summary>
        public bool getHeroActive
        {
            set { _getNewHeroesButton.gameObject.SetActive(value); }
        }

        protected override void Awake()
        {
            // Sends a hero_flow stat event, then opens the heroes store; when that store closes
            // the content is recomputed, since the hero lists may have changed meanwhile.
            _getNewHeroesButton.onClick.AddListener(() =>
            {
                StatEvent statEvent = new StatEvent(StatEventType.hero_flow,
                    new List<EventField> { new EventField("reason", EventFieldType.pd16, "get_heroes_click") });
                TheGame.ioc.getClass<Game.Stat.IStat>(false).sendEvent(statEvent,
                    new StatFieldsName.FieldGroups[1]);
                StoreHelper.showStore(ProductCategory.heroes, (ShopWindow view) =>
                {
                    view.onClosed += _ =>
                    {
                        updateScrollContentWithReset();
                    };
                });
            });

            _inventoryButton.onClick.AddListener(() =>
            {
                guiManager.instance.loadWindow<Gear.GearWindow>().showInventory(GOInventoryType.gear_item, -1, GearMode.inventory);
            });
            
            _gemsButton.onClick.AddListener(() =>
            {
                guiManager.instance.loadWindow<Gear.GearWindow>()
                    .showInventory(GOInventoryType.spell_rune | GOInventoryType.gear_rune, -1, GearMode.craft);
            });
            
            // The locked variant of the inventory button only shows the inventory_lock tooltip
            // anchored to itself.
            _inventoryLockButton.onClick.AddListener(() =>
            {
                var tooltipSettings = new Tooltip.Settings(_inventoryLockButton.gameObject, "inventory_lock");
                var tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(_inventoryLockButton.transform);
                tooltip.show(tooltipSettings);
            });

            initTabs();
            portraitContextMenu.hide();
            portraitContextMenu.onInfo += heroId =>
            {
                openHeroInfoScreen(heroId);
            };

            // Re-enabling the scroller is deferred by a coroutine, which is only started while the
            // window is active in the hierarchy; portraits are undarkened regardless.
            portraitContextMenu.onHidden += () =>
            {
                if (gameObject.activeInHierarchy)
                    StartCoroutine(deferredEnableScrollIfMenuHidden());
                
                togglePortraitsDarkened(false);
            };

            _collectionWeightIcon.color = _collectionWeightText.color = GUIConstant.ColorAttention;
            _collectionWeightIcon.GetComponent<Button>().onClick.AddListener(() => { Tooltip.show("collection_power", _collectionWeightIcon); });

            // Other code can lock scrolling through this event; the lock is remembered so that
            // closing the menu does not unlock a scroller the event locked.
            _eventDispatcher.instance.addEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);
            base.Awake();

        }
        
        private void OnEnable()
        {
            // A window re-enabled with this flag still set would ignore every portrait click in
            // onItemClicked, so it is cleared on each enable.
            _removeAnimationRunning = false;
        }
        
        /// <summary>
        /// Each new portrait is told whether it sits on the Collected tab and gets callbacks for
        /// clicks, refreshing its siblings, the end of its animation and upgrade-arrow syncing.
        /// </summary>
        public ICarouselItem<PlayerHero> Create(RectTransform parent)
        {
            var carouselItem = _heroPortraitPrefab.gameObject.InstantiateInParent<HeroCollectionCarouselHeroPortrait>(parent, false);
            carouselItem.SetEnvironment(tabsPanel.currentTab == Tabs.Collected, onItemClicked, refreshOtherItems, onAnimationFinished, syncUpgradeArrow);
            _contentItems.Add(carouselItem);
            return carouselItem;
        }

        /// <summary>
        /// Redraws gear on every tracked portrait except the one holding data; the comparison is by
        /// reference.
        /// </summary>
        private void refreshOtherItems(PlayerHero data)
        {
            foreach (var carouselItem in _contentItems)
            {
                if (data != carouselItem.Data)
                {
                    carouselItem.heroPortrait.updateGear(carouselItem.Data);
                }
            }
        }

        /// <summary>
        /// Commits a pending upgrade by replacing the stored before data with after in the
        /// carousel, then clears the pair so any later callback does nothing.
        /// </summary>
        private void onAnimationFinished()
        {
            updateCarouselItem(_before, _after);
            _before = null;
            _after = null;
        }

        /// <summary>
        /// Acts only when both halves are set, which makes repeated calls after the pair was
        /// cleared harmless.
        /// </summary>
        private void updateCarouselItem(PlayerHero before, PlayerHero after)
        {
            if (before != null && after != null)
            {
                _carousel.ReplaceData(before, after);
            }
        }

        /// <summary>
        /// Parameterless wrapper so it can serve as an onRefresh handler; it always resets the
        /// scroller through the default argument.
        /// </summary>
        private void updateScrollContentWithReset()
        {
            updateScrollContent();
        }

        /// <summary>
        /// Selects the current tab's list, copies it and compares it element by element with
        /// _prevList; only on a difference are the menu hidden, the old portraits destroyed, the
        /// layout adjusted and a new Carousel built. TryReady runs in both cases.
        /// </summary>
        private void updateScrollContent(bool resetScroller = true)
        {
            if (!_tabSelected)
                return;
            
            List<PlayerHero> currentHeroes = new List<PlayerHero>();
            switch (tabsPanel.currentTab)
            {
                case Tabs.Collected:
                    currentHeroes = _availableHeroesModel.current;
                    break;
                case Tabs.Locked:
                    currentHeroes = _unavailableHeroesModel.current;
                    break;
                case Tabs.Mercs:
                    currentHeroes = _mercsHeroesModel.current;
                    break;
            }

            // GetRange returns a new list, so later changes to the model's own list cannot alter
            // the snapshot kept in _prevList.
            List<PlayerHero> items = currentHeroes.GetRange(0, currentHeroes.Count);
            if (!items.SequenceEqual(_prevList))
            {
                portraitContextMenu.hide();

                foreach (var feed in _contentItems)
                    Destroy(feed.gameObject);

                _contentItems.Clear();

                GridLayoutGroup glg = _scrollRect.Content.GetComponent<GridLayoutGroup>();
                // The Collected tab, or the enum's default value, gets 80 bottom padding and 120
                // vertical spacing; every other tab gets 64 and 104.
                glg.padding.bottom = (tabsPanel.currentTab == Tabs.Collected || tabsPanel.currentTab == default)
                    ? 80
                    : 64;

                glg.spacing = new Vector2(glg.spacing.x, (tabsPanel.currentTab == Tabs.Collected || tabsPanel.currentTab == default)
                    ? 120
                    : 104);

                // A new Carousel is built on each rebuild; animateRemove passes false so the
                // removal path skips ResetScroller.
                _carousel = new Carousel<PlayerHero>(_scrollRect, this);

                if (resetScroller)
                    _carousel.ResetScroller();

                _carousel.Init(items);

                // Clear empties the previous snapshot object, then the field is pointed at the
                // fresh copy.
                _prevList.Clear();
                _prevList = items;
            }
            TryReady();
        }

        /// <summary>
        /// Handles onRefreshed of the available model; it animates only while Collected is shown
        /// and only when the refreshed value is not Equal to the old one.
        /// </summary>
        private void animateAvailableUpgraded(object before, object after, int item)
        {
            if (tabsPanel.currentTab == Tabs.Collected && !before.Equals(after))
            {
                animateUpgraded(before, after, item);
            }
        }

        /// <summary>
        /// Wired to both the locked and the mercs models, but acts only while the Locked tab is
        /// shown, so refreshes arriving while Mercs is open pass through without animation.
        /// </summary>
        private void animateUnavailableUpgraded(object before, object after, int item)
        {
            if (tabsPanel.currentTab == Tabs.Locked && !before.Equals(after))
            {
                animateUpgraded(before, after, item);
            }
        }

        /// <summary>
        /// The single pending upgrade pair; a second upgrade before the first commits overwrites
        /// it.
        /// </summary>
        PlayerHero _before;
        PlayerHero _after;

        /// <summary>
        /// Resolves the current tab's model, reads the refreshed hero at index item, then searches
        /// the live portraits in the scroll content for the one with the same id.
        /// </summary>
        private void animateUpgraded(object before, object after, int item)
        {
            ItemsListViewEventModel<PlayerHero> currentHeroesModel = new ItemsListViewEventModel<PlayerHero>();
            switch (tabsPanel.currentTab)
            {
                case Tabs.Collected:
                    currentHeroesModel = _availableHeroesModel;
                    break;
                case Tabs.Locked:
                    currentHeroesModel = _unavailableHeroesModel;
                    break;
                case Tabs.Mercs:
                    currentHeroesModel = _mercsHeroesModel;
                    break;
            }

            var updatedHero = currentHeroesModel.getItem(item) as PlayerHero;

            foreach (var carouselItem in _scrollRect.Content.GetComponentsInChildren<HeroCollectionCarouselHeroPortrait>())
            {
                if (carouselItem.Data.id == updatedHero.id)
                {
                    _before = before as PlayerHero;
                    _after = after as PlayerHero;

                    // Either the stamina animation callback or onAnimationFinished commits the
                    // pair; whichever runs first clears it, making the other a no-op.
                    carouselItem.heroPortrait.onStaminaAnimationFinished = () =>
                    {
                        updateCarouselItem(_before, _after);
                    };

                    // The upgrade sound plays only for a level change on the same hero, e.g. level
                    // 4 to 5 with equal ids.
                    if (_before.level != _after.level && _before.id == _after.id)
                        carouselItem.heroPortrait.playUpgradeSound();

                    carouselItem.heroPortrait.animateUpgraded(before as Game.IHero, after as Game.IHero, true);
                    
                    // While the window is inactive the data is committed at once instead of
                    // waiting for an animation callback; the arrow sync runs only on Collected.
                    if (!gameObject.activeInHierarchy)
                    {
                        onAnimationFinished();
                    }
                    else if (tabsPanel.currentTab == Tabs.Collected)
                    {
                        syncUpgradeArrow(carouselItem.heroPortrait.experience);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// True while a removed portrait fades out; onItemClicked ignores clicks during that time.
        /// </summary>
        bool _removeAnimationRunning;
        /// <summary>
        /// Handles onRemoving: sets the portrait's unlocking animator flag, fades it out over 1
        /// second after a 0.5 second delay, then drops it from _contentItems, disables and destroys
        /// it and rebuilds without resetting the scroller.
        /// </summary>
        private void animateRemove(object item)
        {
            var contentItems = _scrollRect.Content.GetComponentsInChildren<HeroCollectionCarouselHeroPortrait>();
            foreach (var portrait in contentItems)
            {
                if (portrait.Data.id == (item as PlayerHero).id)
                {
                    portrait.heroPortrait.experience.GetComponent<Animator>().SetBool("unlocking", true);

                    Action onComplete = () =>
                    {
                        _contentItems.Remove(portrait);
                        portrait.gameObject.disableDestroy();
                        updateScrollContent(false);
                        _removeAnimationRunning = false;
                    };

                    _removeAnimationRunning = true;

                    _guiAnimation.instance.fadeObject(new FaderSettings
                    {
                        target = portrait.gameObject,
                        delay = 0.5f,
                        time = 1f,
                        onComplete = onComplete,
                        isFadeIn = false,
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Detaches every model handler init attached, so models that outlive the window do not
        /// call back into a destroyed object; the dispatcher listener added in Awake is removed
        /// too.
        /// </summary>
        protected override void OnDestroy()
        {
            _availableHeroesModel.onRefresh -= updateScrollContentWithReset;
            _availableHeroesModel.onRefreshed -= animateAvailableUpgraded;

            _unavailableHeroesModel.onRefresh -= updateScrollContentWithReset;
            _unavailableHeroesModel.onRefreshed -= animateUnavailableUpgraded;
            _unavailableHeroesModel.onRemoving -= animateRemove;

            _mercsHeroesModel.onRefresh -= updateScrollContentWithReset;
            _mercsHeroesModel.onRefreshed -= animateUnavailableUpgraded;
            _mercsHeroesModel.onRemoving -= animateRemove;
            
            _eventDispatcher.instance.removeEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);
            base.OnDestroy();
        }

        ItemsListViewEventModel<PlayerHero> _availableHeroesModel;
        ItemsListViewEventModel<PlayerHero> _unavailableHeroesModel;
        ItemsListViewEventModel<PlayerHero> _mercsHeroesModel;

        /// <summary>
        /// Stores the models and subscribes; each += is preceded by -= so calling init again does
        /// not register a handler twice.
        /// </summary>
        public void init(ItemsListViewEventModel<PlayerHero> availableHeroesModel,
            ItemsListViewEventModel<PlayerHero> unavailableHeroesModel, ItemsListViewEventModel<PlayerHero> mercsHeroesModel)
        {
            _availableHeroesModel = availableHeroesModel;
            _unavailableHeroesModel = unavailableHeroesModel;
            _mercsHeroesModel = mercsHeroesModel;

            _availableHeroesModel.onRefresh -= updateScrollContentWithReset;
            _availableHeroesModel.onRefresh += updateScrollContentWithReset;
            _availableHeroesModel.onRefreshed -= animateAvailableUpgraded;
            _availableHeroesModel.onRefreshed += animateAvailableUpgraded;

            _unavailableHeroesModel.onRefresh -= updateScrollContentWithReset;
            _unavailableHeroesModel.onRefresh += updateScrollContentWithReset;
            _unavailableHeroesModel.onRefreshed -= animateUnavailableUpgraded;
            _unavailableHeroesModel.onRefreshed += animateUnavailableUpgraded;
            _unavailableHeroesModel.onRemoving -= animateRemove;
            _unavailableHeroesModel.onRemoving += animateRemove;
            
            _mercsHeroesModel.onRefresh -= updateScrollContentWithReset;
            _mercsHeroesModel.onRefresh += updateScrollContentWithReset;
            _mercsHeroesModel.onRefreshed -= animateUnavailableUpgraded;
            _mercsHeroesModel.onRefreshed += animateUnavailableUpgraded;
            _mercsHeroesModel.onRemoving -= animateRemove;
            _mercsHeroesModel.onRemoving += animateRemove;            
        }

        /// <summary>
        /// The first nonzero call writes the value directly; a later change, say 1200 to 1500,
        /// counts the text up through formatted intermediate values.
        /// </summary>
        public void updateCollectionWeight(int weight)
        {
            if (_lastWeight != 0)
            {
                _guiAnimation.instance.changeNumber(new NumberAdditionSettings
                {
                    target = _collectionWeightText.gameObject,
                    from = _lastWeight,
                    to = weight,
                    onChange = (value) =>
                    {
                        var val = (int)value;
                        _collectionWeightText.text = GUIUtils.formatNumber(val);
                    }
                });
            }
            else
                _collectionWeightText.text = GUIUtils.formatNumber(weight);

            _lastWeight = weight;
        }

        /// <summary>
        /// Exactly one of the inventory button and its locked variant is visible at a time.
        /// </summary>
        public void updateInventoryButtonEnabled(bool isEnable)
        {
            _inventoryButton.gameObject.SetActive(isEnable);
            _inventoryLockButton.gameObject.SetActive(!isEnable);
        }
        
        public void updateGemButtonEnabled(bool isEnable)
        {
            _gemsButton.gameObject.SetActive(isEnable);
        }

        /// <summary>
        /// Collected is always available; Locked and Mercs are available only when their models
        /// hold at least one hero. The Collected and Locked tab buttons also get notification
        /// badges for upgrades, new heroes and unlocks.
        /// </summary>
        private void initTabs()
        {
            tabsPanel = TabPanel.createAfterDivider(gameObject).init<Tabs>((tab) =>
            {
                return tab == Tabs.Collected || (_unavailableHeroesModel.count > 0 && tab == Tabs.Locked) || (_mercsHeroesModel.count > 0 && tab == Tabs.Mercs);
            });
            tabsPanel.onSelected += tabChanged;
            
            var collectedTab = tabsPanel.tabButton(Tabs.Collected);
            var lockedTab = tabsPanel.tabButton(Tabs.Locked);
            
            NotificationUtils.notifyMeAbout(collectedTab.gameObject, NotificationType.HeroUpgrade);
            NotificationUtils.notifyMeAbout(lockedTab.gameObject, NotificationType.HeroNew, NotificationType.HeroUnlock);
        }

        /// <summary>
        /// Ignored during a removal fade. Otherwise the scroller is clamped and frozen on the
        /// portrait's parent with a fixed 240 by 260 vector, the menu is reopened for this portrait
        /// and every other portrait is darkened.
        /// </summary>
        public void onItemClicked(HeroPortrait item)
        {
            if (_removeAnimationRunning)
                return;
            
            var hp = item;

            _scrollRect.Movement = CarouselScroller.MovementType.Clamped;

            GUIUtils.freezeScrollOnPortrait(item.gameObject.transform.parent.gameObject,
                _scrollRect,
                tabsPanel.currentTab == Tabs.Collected,
                new Vector2(240, 260));
            portraitContextMenu.hide();
            portraitContextMenu.show(hp);
            togglePortraitsDarkened(true, hp);
        }

        /// <summary>
        /// The first content load waits for the end of the frame and then for the window to become
        /// active.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            StartCoroutine(WaitCoroutine());
        }

        /// <summary>
        /// Marks a tab as selected, which enables content updates, and clears the removal flag; the
        /// content is rebuilt only while the window is active.
        /// </summary>
        private void tabChanged(Tabs toTab)
        {
            _tabSelected = true;
            _removeAnimationRunning = false;
            if (gameObject.activeInHierarchy)
                updateScrollContent();
        }

        IEnumerator WaitCoroutine()
        {
            yield return new WaitForEndOfFrame();
            while (!gameObject.activeInHierarchy)
            {
                yield return null;
            }
            updateScrollContent();
        }

        /// <summary>
        /// Stops scrolling and finds the hero in the current tab's list; if it is absent nothing
        /// opens. The list is copied into an array so the screen pages through a fixed snapshot,
        /// then hero_portrait_interact is dispatched as a double click.
        /// </summary>
        private void openHeroInfoScreen(string heroId)
        {
            _scrollRect.StopMovement();
            ItemsListViewEventModel<PlayerHero> currentHeroesModel = new ItemsListViewEventModel<PlayerHero>();
            switch (tabsPanel.currentTab)
            {
                case Tabs.Collected:
                    currentHeroesModel = _availableHeroesModel;
                    break;
                case Tabs.Locked:
                    currentHeroesModel = _unavailableHeroesModel;
                    break;
                case Tabs.Mercs:
                    currentHeroesModel = _mercsHeroesModel;
                    break;
            }

            var currentHeroes = currentHeroesModel.current;
            var currentHeroIndex = currentHeroes.FindIndex(hero => hero.id == heroId);
            if (currentHeroIndex == -1)
                return;

            PlayerHero[] copy = new PlayerHero[currentHeroes.Count];
            currentHeroes.CopyTo(copy, 0);

            guiManager.instance.openScreen<HeroInfoScreen>(string.Empty, (screen) =>
            {
                screen.show(copy, currentHeroIndex);
            });
            
            _eventDispatcher.instance.executeEvent("hero_portrait_interact", ItemsListView.ClickType.DoubleClick);
        }

        /// <summary>
        /// skip keeps the selected portrait lit; with null every portrait is changed.
        /// </summary>
        private void togglePortraitsDarkened(bool darkened, HeroPortrait skip = null)
        {
            var items = _scrollRect.Content.GetComponentsInChildren<HeroPortrait>();
            foreach (var portrait in items)
            {
                if (portrait != skip)
                {
                    portrait.setDarkened(darkened);
                }
            }
        }

        /// <summary>
        /// Set only by the one_element_interactive_lock event.
        /// </summary>
        private bool _lockedByEvent;
        /// <summary>
        /// Waits five frames, then restores elastic movement only if the menu is still inactive; if
        /// it was shown again meanwhile, the scroller is left as it is. The lock is released only
        /// when no event holds it.
        /// </summary>
        private System.Collections.IEnumerator deferredEnableScrollIfMenuHidden()
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            if (!portraitContextMenu.gameObject.activeSelf)
            {
                _scrollRect.Movement = CarouselScroller.MovementType.Elastic;
                if (!_lockedByEvent)
                    _scrollRect.Locked = false;
            }
        }

        /// <summary>
        /// The coroutine is only started while the window's own object is active.
        /// </summary>
        private void syncUpgradeArrow(HeroPortraitExperience experience)
        {
            if (!gameObject.activeSelf)
                return;

            StartCoroutine(syncUpgradeArrowCoroutine(experience));
        }

        /// <summary>
        /// Waits until this portrait's arrow animator reaches the move state, giving up if
        /// upgradable turns false, then syncs it to another portrait whose arrow is already moving
        /// so the arrows move in step.
        /// </summary>
        private IEnumerator syncUpgradeArrowCoroutine(HeroPortraitExperience experience)
        {
            var target = experience.GetComponent<Animator>();
            while (target != null && !target.GetCurrentAnimatorStateInfo(0).IsName("move"))
            {
                if (target.GetBool("upgradable") == false)
                    yield break;
                
                yield return null;
            }
            
            var experiences = _scrollRect.Content.GetComponentsInChildren<HeroPortraitExperience>();
            var withMovingArrow = experiences.find(item =>
            {
                if (item == experience)
                    return false;

                var animator = item.GetComponent<Animator>();
                return animator.GetCurrentAnimatorStateInfo(0).IsName("move");
            });
            
            if (withMovingArrow != null)
                target.sync(withMovingArrow.GetComponent<Animator>(), 0);
        }

        /// <summary>
        /// The value must be a bool, otherwise the cast throws; it sets both the scroller lock and
        /// the flag checked when the menu closes.
        /// </summary>
        private void onlyElementInteractiveEvent(object value)
        {
            _scrollRect.Locked = (bool)value;
            _lockedByEvent = (bool)value;
        }
    }
}
