/*
 * Slides a RectTransform in or out along one axis by tweening an offset from its current anchored
 * position. The distance and the screen part the element sits on are measured on the first call
 * and cached. setDirection turns that part and the direction into a sign.
 */
using GameGUI.Animations;
using UnityEngine;

namespace GameGUI.Animations {
    public class SlidingSettings :AnimationSettings {
        public bool slideIn;
        public bool horizontal;
        public float offset;
    }

    /// <summary>
    /// GUI element slider logic
    /// </summary>
    public class SlidingComponent : BaseAnimationComponent {
        private RectTransform _target;
        private bool _slideIn;
        private float _startPos;
        private float _slideLength;
        private GUIUtils.ScreenPart _scrPart;
        public bool isSlidedIn {
            get { return _slideIn; }
        }

        public SlidingSettings settings {
            get { return (SlidingSettings)_settingsInner; }
        }

        public void slideElement(SlidingSettings settingsExtend) {
            _settingsInner = settingsExtend;
            _slideIn = settingsExtend.slideIn;

            if(_target == null) {
                _target = _settingsInner.target.GetComponent<RectTransform>();
                // Without an explicit offset, the distance is the element's current distance from
                // its anchor, plus its size beyond the pivot. Example: horizontal, x = -200, width
                // 100, pivot 0.5 gives 200 + 50 = 250.
                _slideLength = settings.offset == 0f
                                   ? Mathf.Abs(settings.horizontal ? _target.anchoredPosition.x : _target.anchoredPosition.y)
                                   : settings.offset;
                _slideLength += (settings.horizontal ? _target.rect.width : _target.rect.height) * (1 - (settings.horizontal ? _target.pivot.x : _target.pivot.y));
                _scrPart = _target.getScreenPart(null);
            } 
            _startPos = settings.horizontal ? _target.anchoredPosition.x : _target.anchoredPosition.y;
            setDirection(settingsExtend.slideIn);

            // Sliding in eases in and sliding out eases out; isSlidedIn reports the requested
            // direction from the start, not whether the slide has finished.
            tweenTo(0f, _slideLength, settingsExtend.slideIn ? iTween.EaseType.easeInQuad : iTween.EaseType.easeOutQuad);
        }

        private void tweenProgressSlidingComponent(float tweenValue) {
            //здесь обновляем прогресс анимации
            _target.anchoredPosition =
                settings.horizontal ? new Vector3(_startPos + tweenValue, _target.anchoredPosition.y) : new Vector3(_target.anchoredPosition.x, _startPos + tweenValue);
        }

        private void tweenCompleteSlidingComponent() {
            tweenComplete();
        }

        public override void forceComplete() {
            tweenProgressSlidingComponent(_slideLength);
            tweenCompleteSlidingComponent();
        }

        private void setDirection(bool slideIn) {
            _slideLength = Mathf.Abs(_slideLength);
            if(settings.horizontal) {
                // Elements on the right slide in toward negative x and out toward positive x; on
                // other parts the signs flip, and vertically, lower elements slide in upward.
                if(GUIUtils.isRight(_scrPart)) {
                    _slideLength = slideIn ? -_slideLength : _slideLength;
                } else {
                    _slideLength = slideIn ? _slideLength : -_slideLength;
                }
            } else {
                if(GUIUtils.isDown(_scrPart)) {
                    _slideLength = slideIn ? _slideLength : -_slideLength;
                } else {
                    _slideLength = slideIn ? -_slideLength : _slideLength;
                }
            }
        }
    }
}
