/*
 * Shows the treasure-hunt log as a carousel that scrolls on its own. updateContent destroys the
 * old items, pads the log by repeating it, builds a carousel that calls Create for each item, and
 * starts the scroll coroutine. The coroutine first slides the scroller in from the right, then
 * scrolls the content left forever, enabling looping once the content passes its origin.
 */
using System;
using System.Collections.Generic;
using Common;
using UnityEngine;
using GameGUI.Carousel;
using System.Collections;

namespace GameGUI.Windows.TreasureHunt {

    public class TreasureHuntLogView : GUIView, ICarouselFactory<TreasureHuntLogItemData> {
        [SerializeField]
        CarouselHorizontalScroller _scrollRect;
        [SerializeField]
        TreasureHuntLogItem _scrollItemPrefab;
        [SerializeField]
        float _scrollSpeed;
        [SerializeField]
        private int _minLogCount;

        private Carousel<TreasureHuntLogItemData> _carousel;
        private List<TreasureHuntLogItem> _scrollItems = new List<TreasureHuntLogItem>();
        private GameObject _scrollGO { get { return _scrollRect.Content.gameObject; } }
        private Coroutine _moveCoroutine;

        protected override void Awake() {
            base.Awake();
        }

        public void Dispose() {
        }

        /// <summary>
        /// Items are tracked so the next updateContent can destroy them.
        /// </summary>
        public ICarouselItem<TreasureHuntLogItemData> Create(RectTransform parent) {
            var result = _scrollItemPrefab.gameObject.InstantiateInParent<TreasureHuntLogItem>(parent);
            _scrollItems.Add(result);
            return result;
        }

        public void updateContent(List<TreasureHuntLogItemData> log) {
            clearScrollItems();

            // Stopped before restarting so two coroutines never move the same content.
            if(_moveCoroutine != null)
                StopCoroutine(_moveCoroutine);

            if(log.Count > 0) {
                // Unity cannot start a coroutine on an inactive object, so a hidden view gets the
                // content without the motion.
                if(gameObject.activeInHierarchy)
                    _moveCoroutine = StartCoroutine(moveCoroutine());
                var logForPrint = addLog(log, _minLogCount);
                _carousel = new Carousel<TreasureHuntLogItemData>(_scrollRect, this);
                _carousel.ResetScroller();
                _carousel.Init(logForPrint);
            }
        }

        public void init() {
            initScrollPosition();
        }

        private void clearScrollItems() {
            for(int i = 0; i < _scrollItems.Count; ++i)
                Destroy(_scrollItems[i].gameObject);
            _scrollItems.Clear();
        }

        /// <summary>
        /// Movement uses unscaled time, so it keeps going when Time.timeScale is zero; speed is
        /// _scrollSpeed units per second.
        /// </summary>
        IEnumerator moveCoroutine() {
            initScrollPosition();
            _scrollRect.Looped = false;

            var rect = _scrollRect.RectTransform();
            var scrollRect = _scrollGO.RectTransform();
            while(rect.anchoredPosition.x > 0f) {
                yield return null;
                stopRunningAwayContent(rect, scrollRect);
                rect.anchoredPosition += Vector2.left * Time.unscaledDeltaTime * _scrollSpeed;
                // If the content was dragged left past the scroller's remaining offset, the
                // scroller snaps to 0 and the content is reset: content -50 with offset 30 becomes
                // content 20, offset 0.
                if(-scrollRect.anchoredPosition.x > rect.anchoredPosition.x) {
                    scrollRect.anchoredPosition = new Vector2(-scrollRect.anchoredPosition.x - rect.anchoredPosition.x, scrollRect.anchoredPosition.y);
                    rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
                }
            }
            rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
            while(true) {
                yield return null;
                stopRunningAwayContent(rect, scrollRect);
                scrollRect.anchoredPosition += Vector2.left * Time.unscaledDeltaTime * _scrollSpeed;
                // Looping stays off during the slide-in and turns on once the content reaches x 0
                // or less.
                if(!_scrollRect.Looped) {
                    if(scrollRect.anchoredPosition.x <= 0)
                        _scrollRect.Looped = true;
                }
            }
        }

        void stopRunningAwayContent(RectTransform rect, RectTransform scrollRect) {
            // Caps the content's x at the scroller's width minus its offset and stops inertia:
            // width 400 with offset 100 caps it at 300.
            if(scrollRect.anchoredPosition.x > rect.rect.width - rect.anchoredPosition.x) {
                _scrollRect.StopMovement();
                scrollRect.anchoredPosition = new Vector2(rect.rect.width - rect.anchoredPosition.x, scrollRect.anchoredPosition.y);
            }
        }

        /// <summary>
        /// Repeats the whole log until it holds at least the minimum: 3 entries with a minimum of 7
        /// give 9.
        /// </summary>
        List<TreasureHuntLogItemData> addLog(List<TreasureHuntLogItemData> log, int _minLogCount) {
            var tmpLog = new List<TreasureHuntLogItemData>();
            var tmpLogCount = log.Count;
            if(log.Count <= 0)
                return tmpLog;
            var newLog = new TreasureHuntLogItemData[tmpLogCount];
            log.CopyTo(newLog);
            while(tmpLog.Count < _minLogCount)
                tmpLog.AddRange(newLog);
            return tmpLog;
        }

        private void initScrollPosition() {
            var rect  = _scrollRect.RectTransform();
            rect.anchoredPosition = new Vector2(rect.rect.width, rect.anchoredPosition.y);
        }
    }
}
