/*
 * Lists treasure hunt events in a horizontal carousel, with a countdown timer and an event log. A
 * caller passes the element list to setData, which only stores it and destroys existing items, and
 * then calls updateData, which rebuilds the carousel when no items exist and otherwise refreshes
 * the visible ones. The window is also the carousel's item factory through Create, and it hooks
 * each item's fight and select buttons to onFight and onSelect with the item's id. On build, the
 * carousel scrolls so that the first unlocked event, or else the active hunt event, sits near the
 * centre.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using GameGUI.Carousel;
using Game;
using StringInject;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.TreasureHunt
{
    using Settings = GUITimerSettings;

    public class TreasureHuntWindow : GUIDialog, ITreasureHuntView
    {
        /// <summary>
        /// Its left offset sets the side padding of the scroll layout.
        /// </summary>
        [SerializeField] private RectTransform _content;

        [SerializeField] private CarouselHorizontalScroller _scrollRect;
        [SerializeField] private TreasureHuntEventItem _scrollItemPrefab;
        [SerializeField] private Text _timerText;
        [SerializeField] private TreasureHuntLogView _logView;
        
        /// <summary>
        /// Recreated by createCarousel; updateData refreshes it only after items exist.
        /// </summary>
        private Carousel<TreasureHuntEventElementInfo> _carousel;

        private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        private readonly LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();
        
        /// <summary>
        /// Every item the carousel creates is tracked here, so clearData can destroy them and
        /// updateData can tell whether a carousel has been built.
        /// </summary>
        private List<TreasureHuntEventItem> _scrollItems = new List<TreasureHuntEventItem>();

        private List<TreasureHuntEventElementInfo> _data = new List<TreasureHuntEventElementInfo>();
        
        protected override void Awake()
        {
            base.Awake();
            _timerText.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            updateScrollRect();
        }

        private void updateScrollRect()
        {
            // rect.x is the left edge relative to the pivot, so doubling it gives the full width
            // when the pivot is centred; e.g. a 1920-wide window has rect.x = -960 and yields
            // 1920.
            var screenWidth = Math.Abs(GetComponent<RectTransform>().rect.x * 2);
            var offset = Math.Abs(_content.offsetMin.x * 2);

            // e.g. a 1920 width with a content left offset of -160 (offset 320) gives (1920 - 320)
            // / 2 = 800.
            var padding = (screenWidth - offset)/2;
            
            var scrollLayoutGroup = _scrollRect.Content.GetComponent<LayoutGroup>();
            
            var scrollLayoutPadding = scrollLayoutGroup.padding;

            var padingValue = Math.Abs((int)padding);
            // padding is a RectOffset reference, so setting right through the group and left
            // through the local variable change the same object.
            scrollLayoutGroup.padding.right = padingValue;
            scrollLayoutPadding.left = padingValue;
        }

        public event Action<string> onFight;
        public event Action<string> onSelect;

        /// <summary>
        /// Read fresh from the injected player state on each access.
        /// </summary>
        private GOTreasureHunt thunt => _playerState.instance.state.thunt;

        public override void show(bool isModal)
        {
            base.show(isModal);
            // The log view is initialised again every time the dialog is shown.
            _logView.init();
        }

        public void setData(List<TreasureHuntEventElementInfo> data)
        {
            // setData does not rebuild; updateData must follow to create the carousel from the new
            // list.
            _data = data;
            clearData();
        }

        public void updateData()
        {
            // setData has already cleared the items, so the call that follows it always rebuilds;
            // only a later updateData with the same data reaches the cheaper refresh.
            if (_data == null || _scrollItems.Count == 0)
            {
                createCarousel();
                return;
            }

            _carousel.UpdateCurrentItems();
        }

        /// <summary>
        /// Each instance is parented under the given transform, wired back to this window's click
        /// handlers and recorded for later destruction.
        /// </summary>
        public ICarouselItem<TreasureHuntEventElementInfo> Create(RectTransform parent)
        {
            var itemGO = _scrollItemPrefab.gameObject.InstantiateInParent<TreasureHuntEventItem>(parent, false);
            itemGO.SetEnvironment(this, onFightButtonClick, onSelectButtonClick);
            _scrollItems.Add(itemGO);

            return itemGO;
        }

        public void updateTimer(long timeLeft)
        {
            // Any countdown already on the label is removed first, so repeated calls never stack
            // two timers on one text.
            _guiTimer.instance.tryRemoveTimer(_timerText);

            // Zero or negative time hides the label instead of showing an expired countdown.
            if (timeLeft > 0)
            {
                _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(
                    Settings.fromStop(_timerText, timeLeft)
                    .apply((time => string.Format("{0}", TimeFormatter.formatTimeLong(time))))
                );
            }
            else
            {
                _timerText.gameObject.SetActive(false);
            }
        }

        public void updateLog(List<GOTreasureHuntLogItem> th_log)
        {
            var logItems = new List<TreasureHuntLogItemData>();
            // Each log entry is wrapped in view data, keeping the order, before it is passed to
            // the log view.
            for(var i=0; i < th_log.Count; i++)
            {
                var itemData = new TreasureHuntLogItemData(th_log[i]);
                logItems.Add(itemData);
            }
            _logView.updateContent(logItems);
        }

        private void clearData()
        {
            for (var i = 0; i < _scrollItems.Count; i++)
            {
                // Unity's Destroy takes effect only after the current update, but the list is
                // cleared at once, so the rest of this frame already sees no items.
                Destroy(_scrollItems[i].gameObject);
            }
                
            _scrollItems.Clear();
        }

        private void onFightButtonClick(TreasureHuntEventItem itemGO)
        {
            // Clicks are ignored when nobody subscribes.
            if (onFight != null)
            {
                onFight.Invoke(itemGO.Data.itemId);
            }
        }

        private void onSelectButtonClick(TreasureHuntEventItem itemGO)
        {
            if (onSelect != null)
            {
                onSelect.Invoke(itemGO.Data.itemId);
            }
        }

        /// <summary>
        /// Picks the data index the carousel should start near. It takes the last entry with lock
        /// status None, because the list is reversed; failing that, the last entry matching the
        /// active hunt ident; otherwise null, which leaves the carousel at its start.
        /// </summary>
        private int? getFirstIndex()
        {
            if (_data == null)
            {
                return null;
            }

            // Помним что список в обрантом порядке
            var firstIndex = _data.FindLastIndex(e => e.viewInfo.lockStatus == TreasureHuntEventElementViewInfo.LockStatus.None);
            if (firstIndex >= 0)
            {
                return firstIndex;
            }

            // Each link is checked because the player may have no hunt or no active event.
            if (thunt != null && thunt.active != null && !string.IsNullOrEmpty(thunt.active.ident))
            {
                firstIndex = _data.FindLastIndex(e => e.itemId == thunt.active.ident);
                if (firstIndex >= 0)
                {
                    return firstIndex;
                }
            }

            return null;
        }

        private void createCarousel()
        {
            clearData();

            _carousel = new Carousel<TreasureHuntEventElementInfo>(_scrollRect, this);
            _carousel.ResetScroller();
            
            int? firstElequestIndex = null;
            var firstIndex = getFirstIndex();
            int centerElementIndex = GUIUtils.getCenterElementNumber(_scrollRect, _scrollItemPrefab.Rect);
            if (firstIndex.HasValue && firstIndex.Value >= centerElementIndex)
            {   
                // e.g. firstIndex 7 with centerElementIndex 2 starts the carousel at element 5;
                // with firstIndex 1 the start stays null and no start scroll is applied.
                firstElequestIndex = firstIndex.Value - centerElementIndex;
            }
            
            // The scroll callback is passed only when a start index was found; null leaves the
            // initial position alone.
            System.Action setStartElement = firstElequestIndex.HasValue ? () => GUIUtils.scrollInitCallback(_scrollRect, _scrollItemPrefab.Rect) : null;
            
            _carousel.Init(_data, false, setStartElement, firstElequestIndex);
        }
    }
}
