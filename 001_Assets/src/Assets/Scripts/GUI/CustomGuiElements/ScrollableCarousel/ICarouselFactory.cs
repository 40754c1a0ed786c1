/*
 * Contract that creates a carousel item for a given data type under a parent RectTransform.
 */
using UnityEngine;

namespace GameGUI
{
    public interface ICarouselFactory<TData>
    {
        ICarouselItem<TData> Create(RectTransform parent);
    }
}
