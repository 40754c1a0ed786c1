/*
 * Public entry point for the GUI tweens. Each call hangs a fresh child GameObject under the
 * target, carrying the matching animation component, and hands that component the settings, so the
 * tween and its iTween callbacks run on the child rather than on the target.
 */
using System;
using UnityEngine;

namespace GameGUI.Animations {
    public class GUIAnimation : IGUIAnimation {
        public void fadeObject(FaderSettings settings) {
            startingComponentRoutine<FaderComponent>(settings.target, fader => { fader.fadeElement(settings); });
        }

        public void changeNumber(NumberAdditionSettings settings) {
            startingComponentRoutine<NumberAdditionComponent>(settings.target,
                adder => { adder.animateAdding(settings); });
        }


        public void slideObject(SlidingSettings settings) {
            startingComponentRoutine<SlidingComponent>(settings.target, slider => { slider.slideElement(settings); });
        }

        public void scaleObject(ScalingSettings settings) {
            startingComponentRoutine<ScalingComponent>(settings.target, scaler => { scaler.scaleTarget(settings); });
        }

        
        public void stopAnimationRecursive(GameObject target) {
            // GetComponentsInChildren includes the target itself and only active descendants, so
            // components under inactive children are not stopped.
            var subAnimations = target.GetComponentsInChildren<BaseAnimationComponent>();
            foreach(var subAnimation in subAnimations) {
                subAnimation.stop();
            }
        }

        private void startingComponentRoutine<T>(GameObject target,Action<T> startAction) where T : BaseAnimationComponent {
            if(target == null) {
                return;
            }
            
            var sourcePlaceholderTransform = target.transform;
            // Only direct children are checked, and that is where the holders made below sit; an
            // earlier animation of the same type is brought to its end state before the new one
            // starts.
            foreach(Transform logic in sourcePlaceholderTransform) {
                var animationComponent = logic.GetComponent<T>();
                if(animationComponent != null) {
                    animationComponent.forceComplete();
                }
            }

            var type = typeof(T);
            // This GameObject constructor adds T and names the holder after it, for example
            // FaderComponent.
            var tweenLogicHolder = new GameObject(type.Name, type).transform;
            tweenLogicHolder.SetParent(sourcePlaceholderTransform);
            startAction(tweenLogicHolder.GetComponent<T>());
        }
    }
}
