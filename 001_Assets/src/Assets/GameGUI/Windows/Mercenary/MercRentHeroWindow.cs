/*
 * Shows the player's heroes already offered for rent in a carousel and lets each price be edited
 * in place. writeRentHeroList rebuilds the items, each of which reports price edits through
 * onPriceChange, and the market button raises onRentHeroClick.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using GameGUI.Carousel;
using Interfaces.GameGUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI.Windows.Mercenary
{
    public class MercRentHeroWindow: MercenaryWindow, ICarouselFactory<RentHeroGO>
    {
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private CarouselVerticalScroller _scrollRect;
        [SerializeField] private RentHeroItem _rentHeroItem;
        [SerializeField] private ButtonExtended _sendMarket;
        [SerializeField] private RectTransform _scrollContentRect;

        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private List<RentHeroItem> _heroes = new List<RentHeroItem>();
        /// <summary>
        /// Both callbacks must be assigned before they are handed on: Start subscribes the value
        /// onRentHeroClick holds at that moment, and Create passes the current onPriceChange, so
        /// later assignments do not reach the button or existing items.
        /// </summary>
        public Action onRentHeroClick;
        public Action<string, int> onPriceChange;
        private Carousel<RentHeroGO> _carousel;

        #region Base
        
        /// <summary>
        /// Write-only: a positive value shows the market button; 0 hides it and sets the scroll
        /// content height to the same value setPrepareNothing uses. Negative values only hide the
        /// button.
        /// </summary>
        public Int32 diffLimit
        {
            set { _sendMarket.gameObject.SetActive(value > 0); if (value == 0) _scrollContentRect.sizeDelta = new Vector2(_scrollContentRect.sizeDelta.x, 1339.3f); }
        }

        public override void Start()
        {
            base.Start();
            // Removing before adding keeps a single subscription if Start runs again.
            _sendMarket.onClickSingle -= onRentHeroClick;
            _sendMarket.onClickSingle += onRentHeroClick;
            windowSpecialized = WindowSpecialized.Collection;
        }
        
        #endregion

        
        public ICarouselItem<RentHeroGO> Create(RectTransform parent)
        {
            var hero = _rentHeroItem.gameObject.InstantiateInParent<RentHeroItem>(parent, false);
            hero.SetEnvironment(onPriceChange);
            _heroes.Add(hero);
            return hero;
        }

        /// <summary>
        /// Destroys previous items and hides the loading mark before the carousel creates one item
        /// per entry through Create.
        /// </summary>
        public void writeRentHeroList(List<RentHeroGO> heroes)
        {
            clearData();
            _loading.SetActive(false);
            _carousel = new Carousel<RentHeroGO>(_scrollRect, this, null, null, 2);
            _carousel.ResetScroller();
            _carousel.Init(heroes);
        }

        public void setPrepareNothing()
        {
            _sendMarket.gameObject.SetActive(false);
            _scrollContentRect.sizeDelta = new Vector2(_scrollContentRect.sizeDelta.x, 1339.3f);
        }
        
        /// <summary>
        /// Skips entries already destroyed, since destroyed Unity objects compare equal to null.
        /// </summary>
        private void clearData()
        {
            if(_heroes.Count > 0)
            {
                foreach (var t in _heroes)
                {
                    if (t != null)
                    {
                        Destroy(t.gameObject);
                    }
                }
                
                _heroes.Clear();
            }
        }
        
        /// <summary>
        /// Positive seconds show a countdown, truncated to whole seconds; zero or less removes the
        /// timer and hides its text.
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
    }
}
