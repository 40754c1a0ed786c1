/*
 * Animates a float between two values through BaseAnimationComponent and reports each intermediate
 * value to onChange, which therefore must be set.
 */
using UnityEngine;

namespace GameGUI.Animations {
    public class NumberAdditionSettings : AnimationSettings {
        public float from;
        public float to;
        public System.Action<float> onChange;
        public iTween.EaseType easeType = iTween.EaseType.linear;
    }

    /// <summary>
    /// number addition logick
    /// </summary>
    internal class NumberAdditionComponent : BaseAnimationComponent {
        private NumberAdditionSettings settings {
            get { return (NumberAdditionSettings)_settingsInner; }
        }

        public void animateAdding(NumberAdditionSettings settingsExtend) {
            _settingsInner = settingsExtend;
            // Equal endpoints or a zero time report the final value and finish at once, without
            // the target activation and delay that tweenTo would apply.
            if (settingsExtend.from == settingsExtend.to || settingsExtend.time == 0) {
                tweenProgressNumberAdditionComponent(settingsExtend.to);
                tweenComplete();
            } else {
                tweenTo(settingsExtend.from, settingsExtend.to,settingsExtend.easeType);
            }
        }

        private void tweenProgressNumberAdditionComponent(float tweenValue) {
            ((NumberAdditionSettings)_settingsInner).onChange(tweenValue);
        }

        private void tweenCompleteNumberAdditionComponent() {
            tweenComplete();
        }

        public override void forceComplete() {
            // Reporting to before completing makes the listener end on the exact target value.
            tweenProgressNumberAdditionComponent(settings.to);
            tweenCompleteNumberAdditionComponent();
        }
    }
}
