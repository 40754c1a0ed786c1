/*
 * Tweens a target's uniform localScale between two factors on an ease-out cubic curve.
 */
using UnityEngine;

namespace GameGUI.Animations {
    public class ScalingSettings : AnimationSettings {
        public float from;
        public float to;
    }

    internal class ScalingComponent : BaseAnimationComponent {
        private Vector3 _baseScale;
        public ScalingSettings settings {
            get { return (ScalingSettings)_settingsInner; }
        }

        public void scaleTarget(ScalingSettings settingsExtend) {
            _settingsInner = settingsExtend;
            // The base is fixed at one, so the tween value is the scale itself: going from 0.5 to
            // 1 grows the target from half to full size whatever its scale was before.
            _baseScale = new Vector3(1, 1, 1);
            tweenTo(settingsExtend.from, settingsExtend.to, iTween.EaseType.easeOutCubic);
        }

        private void tweenProgressScalingComponent(float tweenValue) {
            //здесь обновляем прогресс анимации
            _settingsInner.target.transform.localScale = _baseScale * tweenValue;
        }

        public override void forceComplete() {
            tweenProgressScalingComponent(settings.to);
            tweenComplete();
        }
    }
}
