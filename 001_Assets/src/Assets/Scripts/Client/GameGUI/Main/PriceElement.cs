/*
 * Shows a price as a number with a currency icon, or as plain text for a real-money price, and
 * colours it by whether the player can afford it. Three setters choose the kind of price: an
 * in-game currency bundle, a clan stash amount or a real-money string. Each setter stores its
 * value, recomputes affordability through setAffordable and then redraws through a showPrice
 * overload. When both gold and premium are required, each currency gets its own cloned
 * MultipleCurrencyContainer, kept in the multipleCurrency dictionary, instead of the single text
 * and image. The discount setters put the new price on a SalePayIcon and grey or strike out the
 * old one; the _crossedOut flag then stops later affordability updates from recolouring it.
 * Listeners added in Awake and removed in OnDestroy refresh affordability whenever the player's
 * wealth data or accrued rewards change.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.Server;
using Game;
using Game.Auxiliary;
using Game.Battle;
using GameGUI.Other;
using Platform;
using Server.Auxiliary;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class PriceElement : GUIView
    {
        [SerializeField] private Text _onlyTextPrice;
        [SerializeField] private Text _priceText;
        [SerializeField] private Image _priceImage;
        /// <summary>
        /// Shown only while the single-price path has a sprite to display, and hidden in the
        /// gold-plus-premium layout. If it is left unassigned, Awake looks it up by the child name
        /// "PriceImageContainer".
        /// </summary>
        [SerializeField, Tooltip("disabled when price is empty")] private GameObject _priceImageContainer;
        /// <summary>
        /// Template that addPrice clones once per currency in the gold-plus-premium layout. The
        /// clones are parented under _pricesContaner, or under this object when that field is
        /// unassigned.
        /// </summary>
        [SerializeField] private MultipleCurrencyContainer containerPrice;

        [SerializeField] private SalePayIcon salePayIcon;
        [SerializeField] private GameObject _strike;
        /// <summary>
        /// Parent of the per-currency clones. It is activated only for the gold-plus-premium layout
        /// and hidden again in Awake and reInit. A Grayscaler on it, if present, is switched to
        /// grayscale when the old price is crossed out.
        /// </summary>
        [SerializeField] private Transform _pricesContaner;

        /// <summary>
        /// Shown while the player can't pay, unless the price is marked as crossed out.
        /// </summary>
        [SerializeField] private GameObject _glowNoMoney;

        /// <summary>
        /// When set, Awake leaves the price image's scale, anchors and position as they were
        /// authored.
        /// </summary>
        [SerializeField] private bool imageLock;

        private RecompenseHelper _required;
        private int _requiredClanStash;
        private string _requiredMoney;
        private NameChanger __elementName;
        /// <summary>
        /// Set once the price is shown as a pre-discount value. While it is true, the affordability
        /// code skips recolouring, so the disabled colour stays. Only reInit clears it.
        /// </summary>
        private bool _crossedOut;
        /// <summary>
        /// When false, numeric prices are shown as the raw string instead of going through
        /// GUIUtils.formatNumber.
        /// </summary>
        public bool formatedNumber = true;


        private const string LogTag = "PriceElement";
        private const float IconScale = 0.75f;

        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
        private readonly LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();
        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private readonly LazyInjection<IRecompenseAccruer> _recompenseAccruer = new LazyInjection<IRecompenseAccruer>();

        /// <summary>
        /// Setting an in-game price is refused with an error log while a real-money price is set,
        /// so that string must first be cleared with requiredMoney = null or reInit. Otherwise the
        /// setter stores the bundle, updates playerCanPay and colours, and then redraws.
        /// </summary>
        public RecompenseHelper required
        {
            get { return _required; }
            set
            {
                if (!String.IsNullOrEmpty(_requiredMoney))
                {
                    _log.instance.LogError(LogTag, "tried to set inner currency price when real money already required!");
                    return;
                }
                _required = value;
                setAffordable();
                showPrice(_required);
            }
        }

        /// <summary>
        /// Has the same real-money guard as required. A positive value makes setAffordable check
        /// the clan's funds instead of the player's, and the amount is drawn with the clan-points
        /// sprite.
        /// </summary>
        public int requiredClanStash
        {
            get { return _requiredClanStash; }
            set
            {
                if (!String.IsNullOrEmpty(_requiredMoney))
                {
                    _log.instance.LogError(LogTag, "tried to set inner currency price when real money already required!");
                    return;
                }
                _requiredClanStash = value;
                setAffordable();
                showClanStash(_requiredClanStash);
            }
        }

        /// <summary>
        /// Drops any in-game bundle before storing the string, then draws it with no sprite, which
        /// also sends a non-empty string to _onlyTextPrice. Assigning null or empty here is what
        /// lifts the guard in the other two setters.
        /// </summary>
        public string requiredMoney
        {
            get { return _requiredMoney; }
            set
            {
                _required = null;
                _requiredMoney = value;
                if (!String.IsNullOrEmpty(_requiredMoney))
                {
                    _log.instance.LogFormat(LogTag, "setting real money price '{0}'", _requiredMoney);
                }
                setAffordable();
                showPrice(_requiredMoney, null);
            }
        }

        public BattleType? battleType { get; set; }

        /// <summary>
        /// Holds one cloned container per currency in the gold-plus-premium layout. The bundle
        /// overload of showPrice destroys and clears them before each redraw, and addPrice skips a
        /// currency that is already present.
        /// </summary>
        private Dictionary<Recompense, MultipleCurrencyContainer> multipleCurrency = new Dictionary<Recompense, MultipleCurrencyContainer>(); 

        /// <summary>
        /// Last affordability result. Both setAffordable and the dual-currency drawing code write
        /// it, so its value comes from whichever ran last.
        /// </summary>
        public bool playerCanPay { get; private set; }

        /// <summary>
        /// Created on first access; setAffordable passes each affordability result to it.
        /// </summary>
        public NameChanger elementName
        {
            get { return __elementName ?? (__elementName = new NameChanger(this)); }
        }

        protected override void Awake()
        {
            base.Awake();
            // Falls back to children named "PriceText" and "PriceImage" when the references
            // weren't assigned in the inspector.
            if (_priceText == null)
            {
                _priceText = SceneUtils.findChildRecursive<Text>(gameObject, "PriceText");
            }
            if (_priceImage == null)
            {
                _priceImage = SceneUtils.findChildRecursive<Image>(gameObject, "PriceImage");
            }
            // Recentres the icon at 0.75 scale on a centred anchor and pivot, so the sprite sits
            // in the middle of its slot.
            if (_priceImage != null && !imageLock)
            {
                _priceImage.transform.localScale = new Vector3(IconScale, IconScale, IconScale);
                Vector2 oldCenter = new Vector2(.5f, .5f);
                _priceImage.rectTransform.anchorMax = _priceImage.rectTransform.anchorMin = _priceImage.rectTransform.pivot = oldCenter;
                _priceImage.transform.localPosition = Vector3.zero;
            }
            if (_priceImageContainer == null)
            {
                var t = SceneUtils.findChildRecursive<Transform>(gameObject, "PriceImageContainer");
                if (t != null)
                {
                    _priceImageContainer = t.gameObject;
                }
            }

            // Recomputes affordability whenever the player's wealth data changes.
            _gameModel.instance.onDataChanged.addEventListener(RMPath.addUserAlias("wealth"), setAffordable);

            // The reward-change listener is added only when the player's raw data is already
            // loaded. OnDestroy repeats the same test to decide whether to remove it.
            if (_gameModel.instance.playerRaw != null && _gameModel.instance.playerRaw.Count > 0)
                _recompenseAccruer.instance.onRecompenseChanged += setAffordable;

            // showPrice might be called before Awake(), so we need values to carry on.
            if (!String.IsNullOrEmpty(_requiredMoney))
            {
                // Reassigning through the setters reruns affordability and drawing now that the
                // references are resolved. A real-money string wins first, then a positive clan
                // stash; otherwise the bundle is used, and a null bundle clears the display.
                requiredMoney = _requiredMoney;
            }
            else if (_requiredClanStash > 0)
            {
                requiredClanStash = _requiredClanStash;
            }
            else
            {
                required = _required;
            }

            // The sale icon and the multi-currency parent start hidden; the discount and
            // dual-currency paths turn them on.
            if (salePayIcon != null)
            {
                salePayIcon.gameObject.SetActive(false);
            }

            if (_pricesContaner != null)
            {
                _pricesContaner.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            _gameModel.instance.onDataChanged.removeEventListener(RMPath.addUserAlias("wealth"), setAffordable);
            if (_gameModel.instance.playerRaw != null && _gameModel.instance.playerRaw.Count > 0)
                _recompenseAccruer.instance.onRecompenseChanged -= setAffordable;
            base.OnDestroy();
        }

        /// <summary>
        /// Returns the element to an empty, uncrossed price and also resets the nested price
        /// element on the sale icon. The in-game setter runs before the real-money one, so if a
        /// real-money string is still set, the first assignment only logs its error and the second
        /// one clears the string.
        /// </summary>
        public void reInit()
        {
            _crossedOut = false;
            if (_strike != null)
            {
                _strike.SetActive(false);
            }
            required = null;
            requiredMoney = null;

            if (salePayIcon != null)
            {
                if (salePayIcon.priceElement != null)
                {
                    salePayIcon.priceElement.reInit();
                }
                salePayIcon.gameObject.SetActive(false);
            }

            if (_pricesContaner != null)
            {
                _pricesContaner.gameObject.SetActive(false);
            }
            _crossedOut = false;
        }

        /// <summary>
        /// Without a sale icon, only the discounted price is shown. With one, the discounted price
        /// goes on the sale icon and the pre-discount price becomes this element's real-money
        /// price, drawn struck through in the disabled colour.
        /// </summary>
        public void setDiscountPrice(string realPrice, string beforeDiscountPrice)
        {
            if (salePayIcon == null)
            {
                requiredMoney = realPrice;
                return;
            }
            salePayIcon.gameObject.SetActive(true);
            salePayIcon.setPrice(realPrice);
            requiredMoney = beforeDiscountPrice;
            // Must come after requiredMoney has drawn the text, because crossText only strikes a
            // field that already holds text. _crossedOut is set either way.
            crossText(_priceText);
            crossText(_onlyTextPrice);
        }

        /// <summary>
        /// Uses the first label sprite for the normal look and the second for the dark one;
        /// salePayIcon must be assigned.
        /// </summary>
        public void setDiscountPriceColor(bool isNormal)
        {
            if (isNormal)
            {
                salePayIcon.setNormalLabel();
            }
            else
            {
                salePayIcon.setDarkLabel();
            }
        }

        /// <summary>
        /// Discount variant for in-game currency bundles; with no sale icon it simply shows the
        /// discounted bundle.
        /// </summary>
        public void setDiscountPrice(RecompenseHelper realPrice, RecompenseHelper beforeDiscountPrice)
        {
            if (salePayIcon == null)
            {
                required = realPrice;
                return;
            }
            showPrice(beforeDiscountPrice);
            // Must follow showPrice, which creates the clones that this greys out.
            crossMultipleCurrency();
            // Assigned to the field rather than through the setter, so the crossed-out
            // pre-discount drawing stays while affordability is checked against the discounted
            // bundle.
            _required = realPrice;
            setAffordable();
            salePayIcon.gameObject.SetActive(true);
            if (salePayIcon.priceElement != null)
            {
                salePayIcon.priceElement.required = realPrice;
            }
            // Moved to the last sibling so it draws above the crossed-out price.
            salePayIcon.transform.SetAsLastSibling();
        }

        private void crossMultipleCurrency()
        {
            _crossedOut = true;
            foreach (var iter in multipleCurrency)
            {
                iter.Value.priceText.color = GUIConstant.settings.primaryColors.disable;
            }
            if (_strike != null)
            {
                _strike.SetActive(true);
                _strike.transform.SetAsLastSibling();
            }
            if (_pricesContaner != null)
            {
                var grayScaler = _pricesContaner.GetComponent<Grayscaler>();
                if (grayScaler != null)
                {
                    grayScaler.setGrayscaleMode(true, true, true);
                }
            }
        }

        /// <summary>
        /// Sets _crossedOut even when the field is missing or empty. The strike and the disabled
        /// colour are applied only to a field that holds text.
        /// </summary>
        private void crossText(Text textField)
        {
            _crossedOut = true;
            if (textField != null && !String.IsNullOrEmpty(textField.text))
            {
                if (_strike != null)
                {
                    _strike.SetActive(true);
                }
                textField.color = GUIConstant.settings.primaryColors.disable;
            }
        }

        /// <summary>
        /// Chooses how to draw an in-game price, and a null bundle clears the single text and icon.
        /// When gold and premium are both set, each gets its own clone. Otherwise the first
        /// positive field in the order premium, gold, VIP, clan, battle, autobattle and tech points
        /// is shown alone with its sprite. For example, a bundle with only vip_points 5 shows "5"
        /// with the VIP sprite. A bundle with no positive field in that list passes empty text and
        /// a null sprite, which hides both.
        /// </summary>
        private void showPrice(RecompenseHelper newRequired)
        {
            if (newRequired == null)
            {
                showPrice(null, null);
                return;
            }

            // Old clones are destroyed first, so a redraw doesn't stack containers or have
            // addPrice skip a currency left over from the previous price.
            foreach (var iter in multipleCurrency)
            {
                Destroy(iter.Value.gameObject);
            }
            multipleCurrency.Clear();


            string priceText = String.Empty;
            Sprite priceSprite = null;

            if (newRequired.premium > 0 && newRequired.gold > 0)
            {
                if (_priceText != null)
                {
                    _priceText.gameObject.SetActive(false);
                }
                if (_priceImageContainer != null)
                    _priceImageContainer.SetActive(false);
                if (_pricesContaner != null)
                {
                    _pricesContaner.gameObject.SetActive(true);
                }

                addPrice(Recompense.gold, newRequired.gold.ToString(), GUIConstant.SpriteGold);
                addPrice(Recompense.premium, newRequired.premium.ToString(), GUIConstant.SpritePremium);

                // The combined price counts as affordable only if each currency can be paid on its
                // own. This replaces the per-currency values that addPrice just wrote.
                playerCanPay = _gameModel.instance.player.canPay(new RecompenseHelper { gold = newRequired.gold }) && _gameModel.instance.player.canPay(new RecompenseHelper { premium = newRequired.premium });
            }
            else if (newRequired.premium > 0)
            {
                priceText = newRequired.premium.ToString();
                priceSprite = GUIConstant.SpritePremium;
            }
            else if (newRequired.gold > 0)
            {
                priceText = newRequired.gold.ToString();
                priceSprite = GUIConstant.SpriteGold;
            }
            else if (newRequired.vip_points > 0)
            {
                priceText = newRequired.vip_points.ToString();
                priceSprite = GUIConstant.SpriteVip;
            }
            else if (newRequired.clan_points > 0)
            {
                priceText = newRequired.clan_points.ToString();
                priceSprite = GUIConstant.SpriteClanPoints;
            }
            else if (newRequired.battle_points > 0)
            {
                priceText = newRequired.battle_points.ToString();
                priceSprite = GUIConstant.SpriteBattlePoints;
            }
            else if (newRequired.autobattle_points > 0)
            {
                priceText = newRequired.autobattle_points.ToString();
                priceSprite = GUIConstant.SpriteAutoBattlePoints;
            }
            else if (newRequired.tech_points > 0)
            {
                priceText = newRequired.tech_points.ToString();
                priceSprite = GUIConstant.SpriteTechPoints;
            }

            // In the dual-currency case this gets empty text and a null sprite, which keeps the
            // single text and icon hidden.
            showPrice(priceText, priceSprite);
        }

        /// <summary>
        /// Clones the template for one currency, fills in its icon and text, sets its layout width
        /// and colours the text by whether that currency alone is affordable. A currency already in
        /// the dictionary is ignored.
        /// </summary>
        private void addPrice(Recompense priceType, string priceText, Sprite priceSprite)
        {
            if (!multipleCurrency.ContainsKey(priceType))
            {
                var instantiateContainer = Instantiate(containerPrice.gameObject,
                    _pricesContaner == null ? transform : _pricesContaner);
                var newContainer = instantiateContainer.GetComponent<MultipleCurrencyContainer>();

                newContainer.gameObject.SetActive(true);

                newContainer.priceImage.gameObject.SetActive(true);
                newContainer.priceImage.sprite = priceSprite;
                newContainer.priceText.gameObject.SetActive(true);

                int number = 0;
                // TryParse leaves 0 on failure, so zero or non-numeric text is shown as given.
                // Text such as "1500" goes through GUIUtils.formatNumber unless formatedNumber is
                // false.
                int.TryParse(priceText, out number);
                newContainer.priceText.text = number == 0 || !formatedNumber ? priceText : GUIUtils.formatNumber(number);
                if (newContainer.layoutElement != null)
                {
                    newContainer.layoutElement.preferredWidth = newContainer.priceText.preferredWidth +
                                                                newContainer.priceImage.preferredWidth - 20;
                }

                if (priceType == Recompense.gold)
                {
                    // Each currency overwrites playerCanPay, so the glow below reflects only the
                    // currency being added.
                    playerCanPay = _gameModel.instance.player.canPay(new RecompenseHelper { gold = int.Parse(priceText) });
                }
                if (priceType == Recompense.premium)
                {
                    playerCanPay = _gameModel.instance.player.canPay(new RecompenseHelper { premium = int.Parse(priceText) });
                }

                // Skipped once the price is marked as crossed out, so its colour and the glow are
                // left as they are.
                if (!_crossedOut)
                {
                    if (_glowNoMoney != null)
                        _glowNoMoney.gameObject.SetActive(!playerCanPay);
                    newContainer.priceText.color = playerCanPay ? Color.white : GUIConstant.settings.primaryColors.noMoney;
                }
                multipleCurrency.Add(priceType, newContainer);
            }
        }

        /// <summary>
        /// Clan stash amounts always use the clan-points sprite.
        /// </summary>
        private void showClanStash(int value)
        {
            showPrice(value.ToString(), GUIConstant.SpriteClanPoints);
        }

        /// <summary>
        /// Draws a single price. Numeric text is formatted unless it parses to 0 or formatting is
        /// off, and the text object is hidden when the string is null or empty. The icon container
        /// and the image are visible only when a sprite is given.
        /// </summary>
        private void showPrice(string priceText, Sprite priceSprite)
        {
            if (_priceText != null)
            {
                int number = 0;
                int.TryParse(priceText, out number);
                _priceText.text = number == 0 || !formatedNumber ? priceText : GUIUtils.formatNumber(number);
                _priceText.gameObject.SetActive(!String.IsNullOrEmpty(priceText));
            }
            if (priceSprite == null && !String.IsNullOrEmpty(priceText) && _onlyTextPrice != null)
            {
                _onlyTextPrice.gameObject.SetActive(true);
                _onlyTextPrice.text = priceText;
            }
            if (_priceImageContainer != null)
                _priceImageContainer.SetActive(priceSprite != null);
            if (_priceImage != null)
            {
                _priceImage.sprite = priceSprite;
                _priceImage.gameObject.SetActive(priceSprite != null);
            }
        }

        /// <summary>
        /// Single-argument overload so the method can serve as a one-parameter callback; it ignores
        /// the argument.
        /// </summary>
        private void setAffordable(object a)
        {
            setAffordable();
        }

        /// <summary>
        /// Recomputes playerCanPay and recolours the price. For gold plus premium, each clone is
        /// coloured by its own currency while playerCanPay keeps the result of canPay(required). A
        /// positive clan stash is checked against the clan's funds. Otherwise the single text and
        /// the glow follow playerCanPay. Colour changes are skipped while crossed out, but the
        /// result is still passed to elementName.
        /// </summary>
        private void setAffordable(object dummy = null, object dummy2 = null)
        {
            // Runs for every path; the clan-stash branch replaces the result.
            playerCanPay = _gameModel.instance.player.canPay(required);

            if (required != null && required.gold > 0 && required.premium > 0)
            {
                if (multipleCurrency.ContainsKey(Recompense.gold))
                {
                    var canPayGold = _gameModel.instance.player.canPay(new RecompenseHelper() { gold = required.gold });
                    if (!_crossedOut)
                    {
                        multipleCurrency[Recompense.gold].priceText.color = canPayGold ? Color.white : GUIConstant.settings.primaryColors.noMoney;
                    }
                }
                if (multipleCurrency.ContainsKey(Recompense.premium))
                {
                    var canPayPremium = _gameModel.instance.player.canPay(new RecompenseHelper() { premium = required.premium });
                    if (!_crossedOut)
                    {
                        multipleCurrency[Recompense.premium].priceText.color = canPayPremium ? Color.white : GUIConstant.settings.primaryColors.noMoney;
                    }
                }
            }
            else if (requiredClanStash > 0)
            {
                playerCanPay = _gameModel.instance.player.clanCanPay(requiredClanStash);
                if (_priceText != null && !_crossedOut)
                {
                    if (_glowNoMoney != null)
                        _glowNoMoney.gameObject.SetActive(!playerCanPay);
                    _priceText.color = playerCanPay ? Color.white : GUIConstant.settings.primaryColors.noMoney;
                }
            }
            else if (_priceText != null && !_crossedOut)
            {
                if (_glowNoMoney != null)
                    _glowNoMoney.gameObject.SetActive(!playerCanPay);
                _priceText.color = playerCanPay ? Color.white : GUIConstant.settings.primaryColors.noMoney;
            }

            elementName.appendAffordable(playerCanPay);
        }
    }
}
