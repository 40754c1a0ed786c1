/*
 * Keeps a data list and a parallel item list in the same order. The factory creates one item per
 * entry inside the scroller's Content, and items are positioned by hand in rows of _cellSize. Init
 * rebuilds everything, runs layout, then optionally resets the scroll or scrolls to an index.
 * Layout also resizes Content along the scroll axis to fit the row count. All position math uses
 * the first item's rect size, so items are treated as equally sized. Scroll changes raise swapEnd
 * at the end edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameGUI.Carousel;

namespace GameGUI
{
    // Карусель: элементы (ICarouselItem, от фабрики) для данных, разложенные в Content прокрутки
    // рядами по cellSize элементов; порядок элементов - порядок данных
    public class Carousel<TData>
    {
        private readonly CarouselScroller _scroller;
        private readonly ICarouselFactory<TData> _factory;
        private readonly Action<ICarouselItem<TData>> _onItemShown;
        private readonly Action<ICarouselItem<TData>> _onItemHidden;
        private readonly int _cellSize;

        /// <summary>
        /// _data[i] and _items[i] always describe the same entry, and every method here that
        /// changes one list changes the other at the same index.
        /// </summary>
        protected readonly List<TData> _data = new List<TData>();
        protected readonly List<ICarouselItem<TData>> _items = new List<ICarouselItem<TData>>();

        // прокрутка дошла до конца содержимого (подгрузить следующую страницу)
        public Action swapEnd;

        public Carousel(CarouselScroller scroller, ICarouselFactory<TData> factory,
            Action<ICarouselItem<TData>> onItemShown = null, Action<ICarouselItem<TData>> onItemHidden = null,
            int cellSize = 1)
        {
            _scroller = scroller;
            _factory = factory;
            _onItemShown = onItemShown;
            _onItemHidden = onItemHidden;
            // A cellSize of 0 or less becomes 1, which keeps the division and modulo in layout and
            // scrollTo valid.
            _cellSize = Math.Max(1, cellSize);
            _scroller.onValueChanged.AddListener(onScroll);
        }

        public List<TData> data { get { return _data; } }
        public List<ICarouselItem<TData>> items { get { return _items; } }

        // новые данные: элементы пересоздаются; resetScroll - в начало; startIndex - прокрутить к элементу
        public void Init(List<TData> data, bool resetScroll = true, Action onInited = null, int? startIndex = null)
        {
            // Clear runs before copying, so passing this carousel's own data list would leave it
            // empty. Pass a separate list.
            Clear();
            _data.AddRange(data);

            for (int i = 0; i < _data.Count; i++)
                _items.Add(createItem(_data[i]));

            // Layout runs before the scroll calls, because scrolling reads item sizes and needs
            // Content already sized.
            layout();

            if (resetScroll)
                ResetScroller();

            if (startIndex.HasValue)
                scrollTo(startIndex.Value);

            if (onInited != null)
                onInited();
        }

        public void ResetScroller()
        {
            _scroller.resetPosition();
        }

        // элементы заново показывают свои данные
        public void UpdateCurrentItems()
        {
            foreach (var item in _items)
                item.Init(item.Data);
        }

        public void ReplaceData(TData before, TData after)
        {
            int index = _data.IndexOf(before);
            // IndexOf uses equality, so only the first matching entry is replaced. Data that is
            // not found is ignored.
            if (index < 0)
                return;

            _data[index] = after;
            _items[index].Init(after);
        }

        public ICarouselItem<TData> GetFirstVisibleElement()
        {
            if (_items.Count == 0)
                return null;

            Vector2 size = itemSize();
            float step = _scroller.isVertical ? size.y : size.x;
            // The offset divided by the row step gives the top row. Example: offset 250 with
            // 100-pixel rows is row 2. A negative offset or a zero size gives row 0.
            int row = step <= 0f ? 0 : Mathf.FloorToInt(Mathf.Max(0f, _scroller.scrollOffset) / step);
            // The first item of the row is row × cellSize, clamped into range. Example: row 2 with
            // cellSize 3 gives index 6.
            return _items[Mathf.Clamp(row * _cellSize, 0, _items.Count - 1)];
        }

        public void Clear()
        {
            foreach (var item in _items)
                removeItem(item);

            _items.Clear();
            _data.Clear();
        }

        protected ICarouselItem<TData> createItem(TData data)
        {
            var item = _factory.Create(_scroller.Content);
            // Passing false keeps the prefab's local layout values instead of its world position.
            item.Rect.SetParent(_scroller.Content, false);
            item.Rect.gameObject.SetActive(true);
            item.Init(data);

            // The shown callback runs after Init, so the listener sees an item already filled with
            // its data.
            if (_onItemShown != null)
                _onItemShown(item);

            return item;
        }

        protected void removeItem(ICarouselItem<TData> item)
        {
            // The hidden callback runs before Clear and Dispose, while the item still holds its
            // state.
            if (_onItemHidden != null)
                _onItemHidden(item);

            item.Clear();
            item.Dispose();

            // The GameObject is destroyed only when the item still has a rect.
            if (item.Rect != null)
                UnityEngine.Object.Destroy(item.Rect.gameObject);
        }

        // ряды по _cellSize элементов: по вертикали сверху вниз, по горизонтали слева направо
        protected void layout()
        {
            Vector2 size = itemSize();
            for (int i = 0; i < _items.Count; i++)
            {
                // Example with cellSize 3: index 7 is row 2, column 1. Vertically it sits at (1w,
                // −2h); horizontally at (2w, −1h).
                int row = i / _cellSize;
                int column = i % _cellSize;
                var rect = _items[i].Rect;

                // The sibling order follows the data order.
                rect.SetSiblingIndex(i);
                rect.anchoredPosition = _scroller.isVertical
                    ? new Vector2(column * size.x, -row * size.y)
                    : new Vector2(row * size.x, -column * size.y);
            }

            // The row count rounds up. Example: 7 items in rows of 3 gives 3 rows.
            int rows = (_items.Count + _cellSize - 1) / _cellSize;
            // Only the scroll axis of Content is resized; the other axis keeps its current size.
            if (_scroller.Content != null)
            {
                _scroller.Content.sizeDelta = _scroller.isVertical
                    ? new Vector2(_scroller.Content.sizeDelta.x, rows * size.y)
                    : new Vector2(rows * size.x, _scroller.Content.sizeDelta.y);
            }
        }

        private void scrollTo(int index)
        {
            Vector2 size = itemSize();
            // The index is clamped before dividing. Example: index 10 with 8 items and cellSize 3
            // becomes 7, which is row 2, so the offset is 2 × step.
            int row = Mathf.Clamp(index, 0, Math.Max(0, _items.Count - 1)) / _cellSize;
            _scroller.scrollOffset = row * (_scroller.isVertical ? size.y : size.x);
        }

        // по вертикали конец - низ (y = 0), по горизонтали - правый край (x = 1)
        private void onScroll(Vector2 position)
        {
            // This fires on every value change while at the edge, so swapEnd can be raised
            // repeatedly. With no items it is never raised.
            bool atEnd = _scroller.isVertical ? position.y <= 0f : position.x >= 1f;
            if (atEnd && _items.Count > 0 && swapEnd != null)
                swapEnd();
        }

        private Vector2 itemSize()
        {
            // The first item's rect stands for all items. No items, or a missing rect, gives a
            // zero size, which callers turn into row 0 or a zero offset.
            return _items.Count == 0 || _items[0].Rect == null ? Vector2.zero : _items[0].Rect.rect.size;
        }
    }
}
