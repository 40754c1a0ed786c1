using System;
using System.Collections.Generic;
using UnityEngine;
using GameGUI.Carousel;

namespace GameGUI
{
    // Карусель чата: новые сообщения вставляются в начало, история дописывается в конец;
    // когда прокрутка доходит до последнего (самого старого) сообщения, зовётся swapEnd - подгрузить историю
    public class ChatCarousel<TData> : Carousel<TData>
    {
        private readonly CarouselScroller _chatScroller;
        private int _firstVisible;

        public Action swapEnd;

        public ChatCarousel(CarouselScroller scroller, ICarouselFactory<TData> factory) : base(scroller, factory)
        {
            _chatScroller = scroller;
        }

        public new TData GetFirstVisibleElement()
        {
            return _data.Count == 0 ? default(TData) : _data[Mathf.Clamp(_firstVisible, 0, _data.Count - 1)];
        }

        // новое сообщение - первым
        public void InsertNewMessage(TData message)
        {
            _data.Insert(0, message);
            _items.Insert(0, createItem(message));
            layout();
        }

        // история: данные, которых ещё нет, дописываются в конец, прокрутка не меняется
        public void UpdateDataHistory(List<TData> data)
        {
            foreach (var message in data)
            {
                if (_data.Contains(message))
                    continue;

                _data.Add(message);
                _items.Add(createItem(message));
            }

            layout();
        }

        // прокрутить на одно сообщение дальше
        public void SkipItem()
        {
            if (_data.Count == 0)
                return;

            _firstVisible = Mathf.Min(_firstVisible + 1, _data.Count - 1);
            var rect = _items[0].Rect;
            _chatScroller.scrollOffset = _firstVisible * (rect == null ? 0f : rect.rect.height);

            if (_firstVisible == _data.Count - 1 && swapEnd != null)
                swapEnd();
        }

        public void UpdateData(TData before, TData after)
        {
            ReplaceData(before, after);
        }

        // элемент заново показывает свои данные
        public void UpdateItem(TData data)
        {
            int index = _data.IndexOf(data);
            if (index >= 0)
                _items[index].Init(data);
        }

        public new void ResetScroller()
        {
            _firstVisible = 0;
            base.ResetScroller();
        }
    }
}
