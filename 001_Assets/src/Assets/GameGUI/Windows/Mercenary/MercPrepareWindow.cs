/*
 * Lets the player pick one of their heroes from a vertical carousel, fetch an allowed rent price
 * range for it and offer it for rent at a typed price. setModels must supply the hero list before
 * the start-up coroutine builds the carousel, which calls Create for each item. Picking a card
 * fills the detail panel and checks stamina. A tired hero raises onCheckRecoverPrice, after which
 * showStaminaWarning can be called. A rested one raises onGetPrice and waits for setRequerement.
 * Each price edit is checked against that range, and the send button, which raises onHeroRent,
 * stays locked until the check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Mercenary;
using GameGUI.Carousel;
using GameGUI.Other;
using Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary
{
    public class MercPrepareWindow : MercenaryWindow, ICarouselFactory<PlayerHero>
    {

        [SerializeField]private CarouselVerticalScroller _scrollRect;
        /// <summary>
        /// Template cloned by Create for each carousel item; _prepareCard below is the single
        /// detail panel for the chosen hero, not a list item.
        /// </summary>
        [SerializeField]private PrepareCard _heroPortraitPrefab;
        [SerializeField]private PrepareCard _prepareCard;
        [SerializeField]private TextMeshProUGUI _timer;
        [SerializeField]private GameObject _priceNotValid;
        [SerializeField]private TextMeshProUGUI _rentComission;
        [SerializeField]private GameObject _rightRow;
        [SerializeField]private GameObject _reqierementLoading;
        [SerializeField]private TextMeshProUGUI _requerement;
        [SerializeField]private InputField _priceInput;
        [SerializeField]private Button _send;

        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
        protected LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private readonly LazyInjection<IMercenaryLibrary> _mercLibrary = new LazyInjection<IMercenaryLibrary>();
        private Carousel<PlayerHero> _carousel;
        /// <summary>
        /// Hero list given by setModels; read when the carousel is built and when updScrollContent
        /// refreshes the cards.
        /// </summary>
        private List<PlayerHero> _availableHeroes;
        /// <summary>
        /// Every card made by Create, kept so highlights can be cleared and the cards destroyed
        /// when the carousel is rebuilt.
        /// </summary>
        private List<PrepareCard> _prepHeroList = new List<PrepareCard>();
        /// <summary>
        /// Allowed range from the last setRequerement, used by priceChange; both start at 0.
        /// </summary>
        private int minPrice, maxPrice;
        private float basePrice;

        /// <summary>
        /// Lock overlay for the send button, created by the first lockMe call and null before it.
        /// </summary>
        public LockableContainer locker { get; private set; }
        
        /// <summary>
        /// Raised by the send button with the chosen hero id and the parsed price.
        /// </summary>
        public event Action<string, int> onHeroRent;
        /// <summary>
        /// Raised with a hero id when a hero with full stamina is chosen; the answer is expected
        /// back through setRequerement.
        /// </summary>
        public event Action<string> onGetPrice;
        /// <summary>
        /// Raised with the hero when its stamina is below maximum, in place of the price request.
        /// </summary>
        public event Action<PlayerHero> onCheckRecoverPrice;
        /// <summary>
        /// Raised with the hero id when the player pays to restore stamina from the warning.
        /// </summary>
        public event Action<string> onStaminaRecover;
        /// <summary>
        /// Kept so closeImpl can close the stamina dialog and, through noPremWarning, the warning
        /// its pay button opened.
        /// </summary>
        public MessageBoxWindow staminaWarning;
        public MessageBoxWindow noPremWarning;

        #region Base
        
        public override void Start()
        {
            base.Start();

            // Starts with no hero chosen: detail panel and price row hidden, input empty.
            _prepareCard.gameObject.SetActive(false);
            _rightRow.SetActive(false);
            _priceInput.text = string.Empty;
            // Every change of the price text re-runs the range check, including changes made by
            // assigning _priceInput.text from code.
            _priceInput.onValueChange.AddListener((args => priceChange()));
            // lockMe creates locker, so it must run before the next line reads locker.
            lockMe(_localization.instance.localizedOrKey("dialog/mercenaries/make_mecenary/button/send"), LockReason.Requirement);
            // While locked, clicking the lock shows a tooltip anchored on the lock button.
            locker.onButtonClicked((() => Tooltip.show("mercenaries_rent_lock", locker.lockButton)));
            
            // Builds the carousel after the frame ends and only once the window is active in the
            // hierarchy.
            StartCoroutine(WaitCoroutine());
            _send.onClick.AddListener((() =>
            {
                // Does nothing if nobody listens or no hero has been loaded into the detail panel.
                if (onHeroRent != null && _prepareCard != null && !string.IsNullOrEmpty(_prepareCard.id))
                {
                    // Parses the typed price; setRequerement and priceChange are what put a number
                    // into the field.
                    var endPrice = 1;
                    Int32.TryParse(_priceInput.text, out endPrice);
                    onHeroRent(_prepareCard.id, endPrice);
                }
            }));
        }

        /// <summary>
        /// Closes both warning dialogs this window may have opened before closing itself.
        /// </summary>
        protected override void closeImpl()
        {
            if (noPremWarning != null) noPremWarning.close();
            if (staminaWarning != null) staminaWarning.close();
            base.closeImpl();
        }

        /// <summary>
        /// When the window is shown again with a hero still in the detail panel, stamina is checked
        /// again, which either asks for a recovery price or requests the rent range anew.
        /// </summary>
        private void OnEnable()
        {
            if (_prepareCard.gameObject.active && _prepareCard.Data != null)
            {
                checkStaminaExist(_prepareCard.Data);
            }
        }

        /// <summary>
        /// Waits for the end of the current frame and then for the window to be active, so the
        /// carousel is laid out inside a visible hierarchy; rebuilds the list from scratch.
        /// </summary>
        private System.Collections.IEnumerator WaitCoroutine()
        {
            yield return new WaitForEndOfFrame();
            while (!gameObject.activeInHierarchy) yield return null; 
            initScrollContent();
            TryReady();
        }
        
        /// <summary>
        /// Same wait as WaitCoroutine, but refreshes the existing cards in place instead of
        /// rebuilding them.
        /// </summary>
        private System.Collections.IEnumerator WaitUpdCoroutine()
        {
            yield return new WaitForEndOfFrame();
            while (!gameObject.activeInHierarchy) yield return null;
            updScrollContent();
            TryReady();
        }
        

        #endregion
        /// <summary>
        /// Carousel factory callback: clones the portrait template under parent, wires its click to
        /// selectCard and its Init to initCard, and records it in _prepHeroList.
        /// </summary>
        public ICarouselItem<PlayerHero> Create(RectTransform parent)
        {
            // Activated before cloning so the copy starts active; the template itself stays active
            // afterwards.
            _heroPortraitPrefab.gameObject.SetActive(true);
            var item = _heroPortraitPrefab.gameObject.InstantiateInParent<PrepareCard>(parent, false);
            item.SetEnvironment(selectCard, initCard);
            _prepHeroList.Add(item);
            return item;
        }


        /// <summary>
        /// Only stores the list; it takes effect when the start-up coroutine builds the carousel,
        /// so it must be called before that.
        /// </summary>
        public void setModels(List<PlayerHero> availableHeroes)
        {
            _availableHeroes = availableHeroes;
        }

        /// <summary>
        /// Swaps one hero object inside the carousel for another and clears every highlight in the
        /// list.
        /// </summary>
        public void updModels(PlayerHero before, PlayerHero after)
        {
            _carousel.ReplaceData(before, after);
            foreach (var card in _prepHeroList)
            {
                card.unselectCard();
            }
        }

        /// <summary>
        /// Meant for use after setModels gave fresh hero objects with the same ids as the shown
        /// ones.
        /// </summary>
        public void updateWithCoroutineContent()
        {
            StartCoroutine(WaitUpdCoroutine());
        }

        /// <summary>
        /// A positive time shows the timer and counts down whole seconds, since the long cast drops
        /// the fraction (90.7 becomes 90); zero or less removes the timer and hides its text.
        /// </summary>
        public void setTimer(double secondsToStop)
        {
            if (secondsToStop > 0)
            {
                _timer.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timer, (long)secondsToStop).apply(Common.TimeFormatter.formatTimeShortTimer));
            }
            else
            {
                _guiTimer.instance.tryRemoveTimer(_timer);
                _timer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Opens the dialog offering to restore stamina for price. While it is open the detail
        /// panel is hidden and sending is locked, yet the list card of the same hero stays
        /// highlighted, because selectCard skips cards whose Data equals the panel's.
        /// </summary>
        public void showStaminaWarning(RecompenseHelper price)
        {
            staminaWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.MercStaminaNotFull, new MessageBoxWindow.Params
            {
                buttonType = MessageBoxWindow.ButtonsType.OkCancel,
                price = price,
                descriptionLocale = "dialog/mercenaries/make_mecenary/stamina_warning",
                payButtonLocale = "dialog/hero_info/button/heal",
                singleShow = true,
                onCancel = (() =>
                {
                    // Cancel drops the choice: clears that hero's list highlight and resets the
                    // detail panel to its empty state.
                    var heroCard = _prepHeroList.FirstOrDefault(x => x.Data == _prepareCard.Data);
                    if (heroCard != null) heroCard.unselectCard();
                    _prepareCard.gameObject.SetActive(false);
                    _rightRow.SetActive(false);
                    _priceInput.text = String.Empty;
                    _priceNotValid.SetActive(false);
                    _timer.gameObject.SetActive(true);
                    _reqierementLoading.SetActive(false);
                })
            });

            // The detail panel still holds the chosen hero here, since selectCard below only
            // deactivates it.
            staminaWarning.payButton.onClickedCheckSuccess = (() =>
            {
                if (onStaminaRecover != null) onStaminaRecover(_prepareCard.Data.id);
                staminaWarning.close();
            });
            
            // If the pay check fails, the dialog it opened is kept so closeImpl can close it.
            staminaWarning.payButton.onClickedCheckFailed = (() =>
            {
                noPremWarning = staminaWarning.payButton.internalWarning;
            });
            
            // Hides the detail panel and locks sending until stamina is restored or another hero
            // is picked.
            selectCard(_prepareCard, false);
            lockMe(_localization.instance.localizedOrKey("dialog/mercenaries/make_mecenary/button/send"), LockReason.Requirement);
        }

        #region Scrolling

        /// <summary>
        /// Destroys all old cards first, because Init below creates a fresh set through Create.
        /// </summary>
        private void initScrollContent()
        {
            foreach (var card in _prepHeroList)
            {
                Destroy(card.gameObject);
            }
            _prepHeroList.Clear();

            // This window is the factory, so Init fills _prepHeroList through Create.
            _carousel = new Carousel<PlayerHero>(_scrollRect, this, null, null, 1);
            _carousel.ResetScroller();
            _carousel.Init(_availableHeroes);
            
            // If a hero was already in the detail panel, it is reloaded from the new card with the
            // same id so the panel shows current data.
            if (_prepareCard.gameObject.activeSelf)
            {
                var existHero = _prepHeroList.FirstOrDefault(x => x.Data.id == _prepareCard.Data.id);
                if (_prepareCard!= null && existHero != null && existHero.Data != null)
                {
                    _prepareCard.Init(existHero.Data);
                }
            }
        }
        
        /// <summary>
        /// Matches cards to heroes by id: a card whose id is found in _availableHeroes gets the new
        /// object, others keep their old Data. UpdateCurrentItems runs only when cards exist, then
        /// all highlights are cleared.
        /// </summary>
        private void updScrollContent()
        {
            foreach (var currentHero in _prepHeroList)
            {
                var newCopyHero = _availableHeroes.FirstOrDefault(x => x.id == currentHero.id);   
                if (newCopyHero != null)
                {
                    currentHero.Data = newCopyHero;
                }
            }
            
            if (_prepHeroList.Any())
            {
                _carousel.UpdateCurrentItems();
            }
            
            foreach (var card in _prepHeroList)
            {
                card.unselectCard();
            }
        }
        #endregion
        
        #region SelectCard

        /// <summary>
        /// Click handler for list cards. Selecting loads the hero into the detail panel and starts
        /// the stamina check; deselecting empties the panel, clears the price and locks sending.
        /// Either way every other card is unhighlighted, so at most one stays selected.
        /// </summary>
        void selectCard(HeroPortraitExtension card, bool isSelected)
        {
            if (isSelected)
            {
                _prepareCard.gameObject.SetActive(true);
                _prepareCard.staminaMargin = 12;
                _prepareCard.Init(card.Data);
                checkStaminaExist(card.Data);
            }
            else
            {
                _prepareCard.gameObject.SetActive(false);
                _rightRow.SetActive(false);
                // Clearing the text fires priceChange, which shows the invalid-price mark; the
                // last line of this branch hides it again, so it must come after.
                _priceInput.text = String.Empty;
                lockMe(_localization.instance.localizedOrKey("dialog/mercenaries/make_mecenary/button/send"), LockReason.Requirement);
                locker.onButtonClicked((() => Tooltip.show("mercenaries_rent_lock", locker.lockButton)));
                _priceNotValid.SetActive(false);
            }

            foreach (var prepareCard in _prepHeroList)
            {
                if (prepareCard.Data != card.Data) prepareCard.unselectCard();
            }
        }

        /// <summary>
        /// Called from PrepareCard.Init whenever a card gets a hero, so a card showing the hero in
        /// the detail panel is highlighted and the rest are not, even after the carousel reuses
        /// cards.
        /// </summary>
        void initCard(PrepareCard card)
        {
            if (_prepareCard.Data == card.Data)
                card.selectCard();
            else
                card.unselectCard();
        }

        #endregion


        /// <summary>
        /// Hides the price row, shows the loading mark, locks sending and asks onGetPrice listeners
        /// for the range of the current hero.
        /// </summary>
        private void getRequerement()
        {
            _rightRow.gameObject.SetActive(false);
            _reqierementLoading.gameObject.SetActive(true);
            // Emptying the field triggers priceChange, which shows the invalid mark; the next line
            // hides it.
            _priceInput.text = String.Empty;
            _priceNotValid.SetActive(false);
            lockMe(_localization.instance.localizedOrKey("dialog/mercenaries/make_mecenary/button/send"), LockReason.Requirement);
            
            if (onGetPrice != null) onGetPrice(_prepareCard.Data.id);
        }

        /// <summary>
        /// Answers are ignored unless they are for the hero still in the detail panel, for example
        /// after the player switched heroes while waiting.
        /// </summary>
        public void setRequerement(string heroId, RentPrice price)
        {
            if (heroId != _prepareCard.Data.id) return;

            minPrice = price.rentMin;
            maxPrice = price.rentMax;
            basePrice = price.fairPrice;
            _requerement.text = price.rentMin + " - " + price.rentMax;
            _reqierementLoading.gameObject.SetActive(false);
            // Setting the fair price runs priceChange, so minPrice and maxPrice must already be
            // stored above; sending is then unlocked.
            _priceInput.text = price.fairPrice.ToString();
            _rightRow.gameObject.SetActive(true);
            
            unlockMe();
        }

        /// <summary>
        /// Accepts only whole numbers inside the stored range, both ends included: with range
        /// 100-500, "500" unlocks sending and shows the commission and timer, while "501", "" or
        /// "abc" lock it and show the invalid mark.
        /// </summary>
        private void priceChange()
        {
            var endPrice = 0;
            if (Int32.TryParse(_priceInput.text, out endPrice) && endPrice >= minPrice && endPrice <= maxPrice)
            {
                _priceNotValid.SetActive(false);
                _rentComission.gameObject.SetActive(true);
                // Fills the commission text with the share not paid out, as a percent: a
                // reward_coef of 0.85 gives about 15.
                _rentComission.text = string.Format(_rentComission.text, (1 - _mercLibrary.instance.mercTemplate.reward_coef) * 100);
                _timer.gameObject.SetActive(true);
                unlockMe();
            }
            else
            {
                lockMe(_localization.instance.localizedOrKey("dialog/mercenaries/make_mecenary/button/send"), LockReason.Requirement);
                _priceNotValid.SetActive(true);
                _rentComission.gameObject.SetActive(false);
                _timer.gameObject.SetActive(false);
            }
        }

        
        /// <summary>
        /// A hero with 3 of 5 stamina only has its recovery price requested; at full stamina the
        /// rent range is fetched at once.
        /// </summary>
        private void checkStaminaExist(PlayerHero card)
        {
            if (card.stamina < card.goHero.MaxStamina)
            {
                if(onCheckRecoverPrice != null) onCheckRecoverPrice(card);
            }
            else
            {
                getRequerement();
            }
        }

        #region Lock
        
        /// <summary>
        /// Creates locker on first use and re-binds it to the send button on every call before
        /// locking it with the given text and reason.
        /// </summary>
        public void lockMe(string lockedText, LockReason reason)
        {
            locker = locker ?? new LockableContainer();
            locker.init(null, new[] { _send.transform.gameObject });
            locker.lockMe(this, _send.transform.parent, lockedText, null, reason);
        }
        
        public void unlockMe() => locker.unlockNotNull();
        #endregion
    }
}
