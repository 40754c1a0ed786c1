/*
 * A ScrollRect subclass exposing its content as Content, an axis flag set by subclasses, and a
 * scalar offset along that axis. The offset setter does nothing while Locked or when there is no
 * content. resetPosition stops movement and returns the content to the start of its axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Carousel
{
    // Прокрутка карусели: содержимое (Content), вид движения, блокировка и зацикливание
    public abstract class CarouselScroller : ScrollRect
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped,
        }

        public MovementType Movement = MovementType.Elastic;

        // заблокированная прокрутка не двигает содержимое
        public bool Locked;

        // содержимое прокручивается по кругу
        public bool Looped;

        public RectTransform Content { get { return content; } }

        public abstract bool isVertical { get; }

        // смещение содержимого вдоль прокрутки от начала
        public float scrollOffset
        {
            get
            {
                if (Content == null)
                    return 0f;
                // In both orientations, moving toward the end increases the offset. Vertical uses
                // anchored y; horizontal negates anchored x, so content shifted left by 200 gives
                // 200.
                return isVertical ? Content.anchoredPosition.y : -Content.anchoredPosition.x;
            }
            set
            {
                // Locked is checked only in this setter; scrolling done by ScrollRect itself does
                // not pass through here.
                if (Content == null || Locked)
                    return;
                Content.anchoredPosition = isVertical
                    ? new Vector2(Content.anchoredPosition.x, value)
                    : new Vector2(-value, Content.anchoredPosition.y);
            }
        }

        public void resetPosition()
        {
            // Movement is stopped first so leftover velocity cannot move the content again after
            // the reset.
            StopMovement();
            if (Content != null)
                Content.anchoredPosition = Vector2.zero;
            // The start is the top for vertical scrolling (y = 1) and the left for horizontal
            // scrolling (x = 0).
            normalizedPosition = isVertical ? new Vector2(0f, 1f) : new Vector2(0f, 0f);
        }
    }
}
