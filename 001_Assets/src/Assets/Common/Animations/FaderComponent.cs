/*
 * Fades a target's alpha through a CanvasGroup added on demand, from 0 to 1 for fade-in or from 1
 * to 0 for fade-out, using BaseAnimationComponent's tween flow.
 */
using Platform;
using UnityEngine;

namespace GameGUI.Animations {
    public class FaderSettings :AnimationSettings {
        public bool blockRaycast = true;
        public bool isFadeIn;
        public iTween.EaseType easeType = iTween.EaseType.linear;
    }

    /// <summary>
    /// GUI element fader logic
    /// </summary>
    internal class FaderComponent : BaseAnimationComponent {
        private CanvasGroup _canvasGroup;
        private FaderSettings settings {
            get { return (FaderSettings)_settingsInner; }
        }

        public void fadeElement(FaderSettings settingsExtend) {
            _settingsInner = settingsExtend;
            _canvasGroup = _settingsInner.target.getOrAddComponent<CanvasGroup>();
            // The start alpha is set right away, so the target does not show at its old alpha
            // during a delay.
            tweenProgressFaderComponent(settingsExtend.isFadeIn ? 0f : 1f);
            tweenTo(settingsExtend.isFadeIn ? 0f : 1f, settingsExtend.isFadeIn ? 1f : 0f,settingsExtend.easeType);
        }

        private void tweenStartFaderComponent() {
            // Raycasts stay off for the whole fade. Completion turns them back on only when
            // blockRaycast is set and alpha ended at exactly 1, so a faded-out target stays
            // click-through.
            _canvasGroup.blocksRaycasts = false;
        }

        private void tweenProgressFaderComponent(float tweenValue) {
            //здесь обновляем прогресс анимации
            _canvasGroup.alpha = tweenValue;
        }

        private void tweenCompleteFaderComponent() {
            if(settings.blockRaycast && _canvasGroup.alpha == 1) {
                _canvasGroup.blocksRaycasts = true;
            }
            tweenComplete();
        }

        public override void forceComplete() {
            tweenStartFaderComponent();
            tweenProgressFaderComponent(settings.isFadeIn ? 1 : 0);
            tweenCompleteFaderComponent();
        }
    }
}
