/*
 * Keeps the label of an off-screen object inside the screen edge and turns a pointer image toward
 * where the object really is, reusing the base label's per-frame placement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    // Надпись, которая за пределами экрана остаётся у его края и указывает стрелкой на свой объект
    public class LabelWithPointer : Label
    {
        [SerializeField] protected Image _pointerBackground;
        [SerializeField] protected Animator _animatorPreserves;
        [SerializeField] protected string _isInCloseRangeParameter;
        [SerializeField] private float _edgeMargin;

        protected override void place(Vector3 viewportPos)
        {
            var onScreen = viewportPos;
            // Behind the camera the viewport point comes out mirrored; flipping x and y about the
            // center and negating z puts the label on the side where the object is.
            if (viewportPos.z < 0f)
                onScreen = new Vector3(1f - viewportPos.x, 1f - viewportPos.y, -viewportPos.z);

            // For example, with _edgeMargin 0.05 an x of 1.3 clamps to 0.95.
            var clamped = new Vector3(Mathf.Clamp(onScreen.x, _edgeMargin, 1f - _edgeMargin),
                Mathf.Clamp(onScreen.y, _edgeMargin, 1f - _edgeMargin), 0f);
            base.place(clamped);

            // стрелка - от надписи к объекту
            var direction = new Vector2(onScreen.x - clamped.x, onScreen.y - clamped.y);
            // A direction of (0.35, 0) gives an angle of 0, pointing right. While on screen the
            // direction is zero, and the last rotation is kept.
            if (_pointerBackground != null && direction.sqrMagnitude > 0f)
            {
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                _pointerBackground.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }
    }
}
