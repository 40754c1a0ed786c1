/*
 * Contract for a disposable carousel item that holds typed data, exposes its RectTransform, and is
 * set up with Init and emptied with Clear.
 */
using System;
using UnityEngine;

namespace GameGUI
{
    public interface ICarouselItem<TData> : IDisposable
    {
        TData Data { get; set; }
        RectTransform Rect { get; }
        void Init(TData data);
        void Clear();
    }
}
