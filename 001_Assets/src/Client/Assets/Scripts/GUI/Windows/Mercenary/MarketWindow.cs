/*
 * Shows the heroes of a mercenary market in a recycled carousel and lets the player filter, sort
 * and hire them. Faction and rarity flags, plus three numeric fields committed in Update, build
 * the MarketFilter sent through OnRefresh. initHeroList only stores the data. Setting sortHeroes
 * or defaultSort sorts the data and rebuilds the carousel, and that carousel must exist before
 * updHeroList is called with a non-empty list. Hiring runs card tap, then openContext, then the
 * context menu, then openContextMessage, then the hire message, then hire and OnHire, and it only
 * starts after setCurrentMarket has marked the market active.
 */
using System;
using Data.GameObjects;
using Game;
using Platform;
using GameGUI.Chat;
using GameGUI.Windows.Chat;
using GameGUI.Windows.HeroCollection;
using GameGUI.Carousel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using GameGUI;
using GameGUI.Panels.Transition;

namespace GameGUI.Windows.Mercenary
{
    /// <summary>
    /// Acts as the factory that the carousel calls to create its card objects, and closes the
    /// filter dropdown on any pointer click that reaches the window.
    /// </summary>
    public class MarketWindow : MercenaryWindow, IMarketView, ICarouselFactory<MarketHeroGO>, IPointerClickHandler
    {
        [SerializeField] private GUILocalized _guiLocalized = null;
        [SerializeField] private Image
                         _collectionWeightIcon;

        [SerializeField] private TextMeshProUGUI
                         _collectionWeightText;

        [SerializeField] private CarouselVerticalScroller
                         _scrollRect;

        [SerializeField] private MarketHeroCard
                         _heroCard;
        
        [SerializeField] private GameObject _factionGrid = null;
        [SerializeField] private FlagItem _factionFlag = null;
        [SerializeField] private GameObject _rarityGrid = null;
        [SerializeField] private FlagItem _rarityFlag = null;
        [SerializeField] private GameObject _noExistingItms = null;
        [SerializeField] private Button _refresh = null;

        [SerializeField] private CustomInputField _level = null;
        [SerializeField] private CustomInputField _power = null;
        [SerializeField] private CustomInputField _cost = null;
        [SerializeField] private Text _mainTxt = null;

        [SerializeField] private ButtonExtended _mainBtn = null;

        [SerializeField] private GameObject _filterItems = null;
        [SerializeField] private TransitionSubbutton[] _filterBtns = null;

        [SerializeField] private HeroPortraitContextMenu _contexMenu = null;
        [SerializeField] private MercSelectHireMessage _message = null;

        public event Action<MarketFilter> OnRefresh;
        public event Action<HireData> OnHire;

        private readonly LazyInjection<IResourceManager>    _resourceManager    = new LazyInjection<IResourceManager>();
        private readonly LazyInjection<IHeroesLibrary>      _heroesLibrary      = new LazyInjection<IHeroesLibrary>();

        /// <summary>
        /// Flag ids that are currently toggled on. Each refresh copies these lists into the filter,
        /// so toggling a flag afterwards does not change a filter that was already sent.
        /// </summary>
        private List<string> _selectedFractions = new List<string>();
        private List<string> _selectedRare = new List<string>();

        /// <summary>
        /// Sent as the market of every hire. _isActiveStatus decides whether tapping a card opens
        /// the context menu at all.
        /// </summary>
        private string _currentMarketId;
        private bool _isActiveStatus;
        /// <summary>
        /// The committed filter values. Update parses them from the input fields, and they are
        /// reset to 0 in setDefaultParameters.
        /// </summary>
        private int minLvl, minPower, maxCost;

        /// <summary>
        /// Every card made by Create, kept so that clearData can destroy them before the carousel
        /// is rebuilt.
        /// </summary>
        private List<MarketHeroCard> _heroes = new List<MarketHeroCard>();
        /// <summary>
        /// Indexed by (int)MarketSort to pick the localized label key. A sort value whose integer
        /// is outside 0..1 throws here.
        /// </summary>
        private List<string> filterNames = new List<string>() { "cost", "weight" };

        private Carousel<MarketHeroGO> _carousel;
        private List<MarketHeroGO> _heroesData = new List<MarketHeroGO>();

        /// <summary>
        /// Filled in by openContext. The name field actually holds hero.id, and both values are
        /// read later by hire and openContextMessage.
        /// </summary>
        private string _selectedHeroName;
        private MarketHeroGO _selected;
        /// <summary>
        /// Stays none until the first sort is set, and none leaves the data in its given order.
        /// </summary>
        private MarketSort _currentSort = MarketSort.none;

        /// <summary>
        /// Sets the sort only when none is chosen yet, so a sort the player already picked wins.
        /// For example, if the player picked weight and the code later sets defaultSort to cost,
        /// the data is still ordered by weight. Either way the data is re-sorted and the carousel
        /// rebuilt.
        /// </summary>
        public MarketSort defaultSort
        {
            set
            {
                
                if (_currentSort == MarketSort.none)
                {
                    _guiLocalized.translate(filterNames[(int)value], _mainTxt);
                    _currentSort = value;
                    sortData();
                }
                else
                {
                    sortData();
                }
            }
        }

        /// <summary>
        /// Unlike defaultSort, this always replaces the current sort, updates the dropdown label
        /// and rebuilds the list.
        /// </summary>
        public MarketSort sortHeroes
        {
            get { return _currentSort; }
            set 
            {
                _guiLocalized.translate(filterNames[(int)value], _mainTxt);
                _currentSort = value;
                sortData();
            }
        }

        public int weight
        {
            set { _collectionWeightText.text = GUIUtils.formatNumber(value, false); }
        }

        /// <summary>
        /// Builds the flag grids from hidden template flags, then wires the filter, input,
        /// dropdown, context-menu and hire-message handlers.
        /// </summary>
        public override void Start()
        {
            base.Start();

            _factionFlag.gameObject.SetActive(false);
            _rarityFlag.gameObject.SetActive(false);

            // Only enum names that have a faction sprite of the same name get a flag. Names with
            // no sprite are skipped silently.
            foreach (var name in Enum.GetNames(typeof(GOHeroFactionWithRandom)))
            {
                Sprite sprite = GUIConstant._FactionSprites.FirstOrDefault(x => x.name == name);
                if (sprite != null)
                {
                    FlagItem factionGO = Instantiate(_factionFlag, _factionGrid.transform);
                    factionGO.transform.localScale = Vector3.one;
                    factionGO.setFlagData(name, sprite);
                    factionGO.gameObject.SetActive(true);
                    // factionGO is declared inside the loop, so each handler toggles its own flag.
                    factionGO.onSelectFlag += (obj) => factionSelect(factionGO);
                }
            }
            foreach (var name in Enum.GetNames(typeof(GOHeroRarity)))
            {
                // The sprite set is loaded again on every pass, and rarities are matched to
                // sprites by name.
                var Maskklasstext = _resourceManager.instance.getResourceAll<Sprite>("GUI/Sprites/CardRarity_icon.png");
                Sprite sprite = Maskklasstext.FirstOrDefault(x => x.name == name);
                if (sprite != null)
                {
                    FlagItem rarityGO = Instantiate(_rarityFlag, _rarityGrid.transform);
                    rarityGO.transform.localScale = Vector3.one;
                    rarityGO.setFlagData(name, sprite);
                    rarityGO.gameObject.SetActive(true);
                    rarityGO.onSelectFlag += (obj) => raritySelect(rarityGO);
                }
            }

            // Existing listeners are cleared so that only this handler builds and sends the
            // filter.
            _refresh.onClick.RemoveAllListeners();
            _refresh.onClick.AddListener(() =>
            {
                // Uses the committed integer values, not the raw field text, so digits typed but
                // not yet confirmed are not sent.
                MarketFilter filter = new MarketFilter()
                {
                    minWeight = minPower,
                    minLevel = minLvl,
                    maxPrice = maxCost,
                    factions = new List<string>(_selectedFractions),
                    rarity = new List<string>(_selectedRare)
                };
                OnRefresh?.Invoke(filter);
            });

            // These handlers only capture the touch keyboard. The value itself is parsed in
            // Update.
            _level.onValueChanged.AddListener(getKeyboardLvl);
            _power.onValueChanged.AddListener(getKeyboardWeight);
            _cost.onValueChanged.AddListener(getKeyboardCost);

            setDefaultParameters();

            _mainBtn.onClick.AddListener(() => _filterItems.SetActive(!_filterItems.activeSelf));

            foreach (var item in _filterBtns)
            {
                item.changeSelected(false);
                item.initMonoChromeEffect();
            }

            _contexMenu.hide();
            // Removing the handler before adding it keeps exactly one subscription.
            _contexMenu.onHire -= openContextMessage;
            _contexMenu.onHire += openContextMessage;

            // Scrolling is restored whenever the menu reports that it is hidden, through the
            // delayed coroutine.
            _contexMenu.onHidden += () => StartCoroutine(deferredEnableScrollIfMenuHidden());

            _message.gameObject.SetActive(false);
            _message.onRentClick -= hire;
            _message.onRentClick += hire;

            _collectionWeightIcon.GetComponent<Button>().onClick.AddListener(() => Tooltip.show("collection_power", _collectionWeightIcon));
        }

        /// <summary>
        /// Each block commits a field when Enter is pressed or keypad Enter is held, or when that
        /// field's touch keyboard is done, not canceled and the field still has focus. A bad parse
        /// gives 0, and the text is rewritten in normalized form, so "abc" becomes "0" and "007"
        /// becomes "7". Enter commits all three fields at once.
        /// </summary>
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || 
                _keyboardLvl != null && _keyboardLvl.done && !_keyboardLvl.wasCanceled && _level.isFocused)
            {
                minLvl = 0;
                Int32.TryParse(_level.text, out minLvl);
                _level.text = minLvl.ToString();
            }
            // A canceled keyboard puts the text back to the last committed value. The keyboard
            // reference is kept, so this repeats every frame after the cancel.
            if (_keyboardLvl != null && _keyboardLvl.done && _keyboardLvl.wasCanceled)
            {
                _level.text = minLvl.ToString();
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || 
                _keyboardCost != null && _keyboardCost.done && !_keyboardCost.wasCanceled && _cost.isFocused)
            {
                maxCost = 0;
                Int32.TryParse(_cost.text, out maxCost);
                _cost.text = maxCost.ToString();
            }
            if (_keyboardCost != null && _keyboardCost.done && _keyboardCost.wasCanceled)
            {
                _cost.text = maxCost.ToString();
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || 
                _keyboardWeight != null && _keyboardWeight.done && !_keyboardWeight.wasCanceled && _power.isFocused)
            {
                minPower = 0;
                Int32.TryParse(_power.text, out minPower);
                _power.text = minPower.ToString();
            }
            if (_keyboardWeight != null && _keyboardWeight.done && _keyboardWeight.wasCanceled)
            {
                _power.text = minPower.ToString();
            }
        }

        /// <summary>
        /// A click anywhere on the window closes the sort dropdown if it is open.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_filterItems.activeSelf)
            {
                _filterItems.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closes the hire message's warning before the base class closes the window.
        /// </summary>
        protected override void closeImpl()
        {
            _message.closeInternalWarning();
            base.closeImpl();
        }

        /// <summary>
        /// Must be called before cards are tapped, because openContext and closeContext do nothing
        /// while isActive is false.
        /// </summary>
        public void setCurrentMarket(string marketId, bool isActive)
        {
            _currentMarketId = marketId;
            _isActiveStatus = isActive;
        }

        /// <summary>
        /// The index comes from the dropdown button and is cast straight to MarketSort, so it also
        /// indexes filterNames.
        /// </summary>
        public void filterChange(int index)
        {
            sortHeroes = (MarketSort)index;
            _filterItems.SetActive(false);
        }
        /// <summary>
        /// The template is switched on only for the copy so that the clone starts active, then
        /// switched off again so that it stays hidden. Each card gets the open and close callbacks.
        /// </summary>
        public ICarouselItem<MarketHeroGO> Create(RectTransform parent)
        {
            _heroCard.gameObject.SetActive(true);
            MarketHeroCard heroCard = _heroCard.gameObject.InstantiateInParent<MarketHeroCard>(parent, false);
            _heroCard.gameObject.SetActive(false);
            _heroes.Add(heroCard);
            heroCard.SetEnvironment(openContext, closeContext);
            return heroCard;
        }

        /// <summary>
        /// Replaces the stored data without redrawing. The carousel is built only when a sort is
        /// set.
        /// </summary>
        public void initHeroList(List<MarketHeroGO> heroes)
        {
            _heroesData.Clear();
            _heroesData.AddRange(heroes);
        }

        /// <summary>
        /// update existing list's data
        /// </summary>
        public void updHeroList(List<MarketHeroGO> heroes)
        {
            // Matches on both holder name and hero name and updates the matched objects in place.
            // Entries with no match keep their old values, and new entries that are not already
            // stored are ignored.
            foreach (var currentHero in _heroesData)
            {
                var heroHire = heroes.FirstOrDefault(x =>
                    x.name == currentHero.name && 
                    x.hero.goHero.HeroName == currentHero.hero.goHero.HeroName
                );
                if (heroHire != null)
                {
                    currentHero.battles_left = heroHire.battles_left;
                    currentHero.price = heroHire.price;
                    currentHero.hero = heroHire.hero;
                }
            }

            // Uses the same keys as sortData but does not rebuild the carousel.
            switch (_currentSort)
            {
                case MarketSort.cost:
                    // Prices 50, 30 and 50 order as 30 first, then the two 50s ordered by Rarity
                    // and then by HeroName.
                    _heroesData = _heroesData.OrderBy(x => x.price).ThenBy(x => x.hero.goHero.Rarity).ThenBy(x => x.hero.goHero.HeroName).ToList();
                    break;
                case MarketSort.weight:
                    _heroesData = _heroesData.OrderBy(x => x.hero.goHero.Weight).ThenBy(x => x.hero.goHero.Rarity).ThenBy(x => x.hero.goHero.HeroName).ToList();
                    break;
            }

            // Refreshes the visible cards from the re-sorted list. It is skipped for an empty
            // list.
            if (_heroesData.Any())
            {
                 _carousel.UpdateCurrentItems();
            }
        }

        /// <summary>
        /// Every call destroys the old cards and builds a new carousel, which calls Create for its
        /// items. It then hides the loading indicator.
        /// </summary>
        private void writeHireHeroList(List<MarketHeroGO> heroes)
        {
            clearData();
            _carousel = new Carousel<MarketHeroGO>(_scrollRect, this);
            _carousel.ResetScroller();
            _carousel.Init(heroes);

            _loading.SetActive(false);

            // An empty list shows the placeholder text in place of cards.
            if (heroes.Count == 0)
            {
                _heroCard.gameObject.SetActive(false);
                _noExistingItms.gameObject.SetActive(true);
            }
        }
        private void setDefaultParameters()
        {
            _level.text = "0";
            minLvl = 0;
            _power.text = "0";
            minPower = 0;
            _cost.text = "0";
            maxCost = 0;
        }

        private void factionSelect(FlagItem item)
        {
            if (_selectedFractions.Contains(item.flagId))
            {
                _selectedFractions.Remove(item.flagId);
                item.activateItem(false);
            }
            else
            {
                _selectedFractions.Add(item.flagId);
                item.activateItem(true);
            }
        }

        private void raritySelect(FlagItem item)
        {
            if (_selectedRare.Contains(item.flagId))
            {
                _selectedRare.Remove(item.flagId);
                item.activateItem(false);
            }
            else
            {
                _selectedRare.Add(item.flagId);
                item.activateItem(true);
            }
        }

        /// <summary>
        /// The null check skips cards whose objects were already destroyed.
        /// </summary>
        private void clearData()
        {
            if (_heroes.Count > 0)
            {
                foreach (var hero in _heroes)
                {
                    if (hero != null)
                    {
                        Destroy(hero.gameObject);
                    }
                }
                _heroes.Clear();
            }
            _noExistingItms.gameObject.SetActive(false);
        }

        private void sortData()
        {
            switch (_currentSort)
            {
                case MarketSort.cost:
                    _heroesData = _heroesData.OrderBy(x => x.price).ThenBy(x => x.hero.goHero.Rarity).ThenBy(x => x.hero.goHero.HeroName).ToList();
                    break;
                case MarketSort.weight:
                    _heroesData = _heroesData.OrderBy(x => x.hero.goHero.Weight).ThenBy(x => x.hero.goHero.Rarity).ThenBy(x => x.hero.goHero.HeroName).ToList();
                    break;
            }
            writeHireHeroList(_heroesData);
        }

        /// <summary>
        /// Clamps and freezes scrolling around the tapped card, then shows the context menu. Hiring
        /// is offered only when isHireLimit is false. The card's data is stored for the later hire.
        /// </summary>
        private void openContext(MarketHeroCard card)
        {
            if (_isActiveStatus)
            {
                _scrollRect.Movement = CarouselScroller.MovementType.Clamped;
                GUIUtils.freezeScrollOnPortrait(card.gameObject, _scrollRect, false, new Vector2(300, 300));
                _contexMenu.hide();
                _contexMenu.showMercContext(card.hero.heroPortrait, !isHireLimit);
                _selectedHeroName = card.Data.hero.id;
                _selected = card.Data;
            }
        }
        /// <summary>
        /// Undoes the scroll clamp and lock that openContext set.
        /// </summary>
        private void closeContext()
        {
            if (_isActiveStatus)
            {
                _scrollRect.Movement = CarouselScroller.MovementType.Elastic;
                _scrollRect.Locked = false;
                _contexMenu.hide();
            }
        }

        /// <summary>
        /// Waits five frames after the menu is hidden before restoring elastic, unlocked scrolling.
        /// </summary>
        private IEnumerator deferredEnableScrollIfMenuHidden()
        {
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            _scrollRect.Movement = CarouselScroller.MovementType.Elastic;
            _scrollRect.Locked = false;
        }

        /// <summary>
        /// The price is cast to int, dropping any fraction. The (int) cast applies to MaxStamina
        /// alone, before the division, so if battleStaminaCost is an int, 100 and 15 give 6
        /// battles.
        /// </summary>
        private void openContextMessage()
        {
            closeContext();

            _message.init((int)_selected.price, 
                          (int)_selected.hero.goHero.MaxStamina/_heroesLibrary.instance.battleStaminaCost,
                          _selected.battles_left
                            );
            _message.gameObject.SetActive(true);
        }

        /// <summary>
        /// Uses the hero and holder chosen in openContext. OnHire is invoked directly, so a
        /// subscriber must be attached before a hire.
        /// </summary>
        private void hire(int battle_count, float current_price)
        {
            OnHire.Invoke(new HireData()
            {
                battle_count = battle_count,
                heroName = _selectedHeroName,
                price = current_price,
                holderName = _selected.name,
                market = _currentMarketId
            });
            _message.gameObject.SetActive(false);
        }

        /// <summary>
        /// Captured whenever a field's text changes, and read by Update to detect a confirmed or
        /// canceled touch keyboard.
        /// </summary>
        private TouchScreenKeyboard _keyboardLvl, _keyboardCost, _keyboardWeight;
        private void getKeyboardLvl(string text)
        {
            _keyboardLvl = _level.getkeyBoard();
        }
        private void getKeyboardCost(string text)
        {
            _keyboardCost = _cost.getkeyBoard();
        }
        private void getKeyboardWeight(string text)
        {
            _keyboardWeight = _power.getkeyBoard();
        }
    }
}
