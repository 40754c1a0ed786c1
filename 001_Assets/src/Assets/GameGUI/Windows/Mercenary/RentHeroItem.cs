/*
 * Carousel item for one hero on rent, showing its allowed price range, fight count and an editable
 * price. A price is committed when Return or keypad Enter is pressed, or when the on-screen
 * keyboard finishes with text while the field is focused. An in-range, changed value is reported
 * through the callback from SetEnvironment and stored in Data.
 */
using System;
using Data.GameObjects;
using GameGUI.Windows.Chat;
using TMPro;
using UnityEngine;

namespace GameGUI.Windows.Mercenary
{
    public class RentHeroItem : MonoBehaviour, ICarouselItem<RentHeroGO>
    {
        
        [SerializeField] private CustomInputField _newPrice;
        [SerializeField] private TextMeshProUGUI _requestPrice;
        [SerializeField] private TextMeshProUGUI _fights;
        [SerializeField] private GameObject _priceNotValid;
        [SerializeField] private HeroPortraitExtension _portrait;

        private Action<string, int>  _onPriceChange;
        private HeroPortrait _heroPortraitPrefab;
        /// <summary>
        /// On-screen keyboard taken from the input field on each text change and read in Update.
        /// </summary>
        private TouchScreenKeyboard _keyboard;

        public RentHeroGO Data { get; set; }
        public RectTransform Rect => (RectTransform)transform;

        public void SetEnvironment(Action<string, int> onPriceChange)
        {
            _onPriceChange = onPriceChange;
        }

        private void getKeyboard(string text)
        {
            _keyboard = _newPrice.getkeyBoard();
        }

        public void Awake()
        {
            _newPrice.onValueChanged.AddListener(getKeyboard);
        }
        
        public void Update()
        {
            // && binds tighter than ||, so the focus and keyboard checks apply only to the
            // on-screen keyboard, while either Enter key commits on its own. A held keypad Enter
            // re-checks every frame, but once the price is stored it is not sent again.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || 
                _keyboard != null && _keyboard.done && !_keyboard.wasCanceled && !string.IsNullOrEmpty(_keyboard.text) && _newPrice.isFocused)
           {
                var newPrice = 0;
                // Text that does not parse leaves newPrice at 0, which is then checked like any
                // other number.
                Int32.TryParse(_newPrice.text, out newPrice);
                
                // With range 10-50 and current 20: entering 30 reports the hero name and 30,
                // stores it and hides the mark; entering 20 only hides the mark; entering 60 shows
                // it.
                if (newPrice <= Data.maxPrice && newPrice >= Data.minPrice && Data.currentPrice != newPrice)
                {
                    if (_onPriceChange != null)
                    {
                        _onPriceChange(Data.hero.goHero.HeroName, newPrice);
                    }
                    Data.currentPrice = newPrice;
                    _priceNotValid.SetActive(false);
                }
            
                if (newPrice == Data.currentPrice)
                {
                    _priceNotValid.SetActive(false);
                }

                if (newPrice > Data.maxPrice || newPrice < Data.minPrice)
                {
                    _priceNotValid.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Fills the row from data, so 2 of 5 fights reads (2/5), and hides the invalid mark.
        /// </summary>
        public void Init(RentHeroGO data)
        {
            Data = data;
            _portrait.Init(data.hero);
            _newPrice.text = data.currentPrice.ToString();
            _requestPrice.text = data.minPrice + " - " + data.maxPrice;
            _fights.text = "(" + data.currentFight + "/" + data.maxFight + ")";
            _priceNotValid.SetActive(false);
        }

        public void Clear()
        {
        }

        public void Dispose() {}
    }
}
