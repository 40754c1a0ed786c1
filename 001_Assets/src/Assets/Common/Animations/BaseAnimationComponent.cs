/*
 * Shared base for iTween-driven GUI animations: a subclass stores its settings in _settingsInner
 * and calls tweenTo. tweenTo activates the target and then starts a value tween on this
 * component's own GameObject, either at once or after a delay run through IScheduler. iTween
 * reports back through method names built from the concrete class name, such as
 * tweenProgressFaderComponent.
 */
using System;
using Platform;
using UnityEngine;

namespace GameGUI.Animations {
    /// <summary>
    /// Base animation logic
    /// </summary>
    public abstract class AnimationSettings {
        public float time = 1f;
        public GameObject target;
        public float delay;
        public bool isCompleted;
        public System.Action onComplete;
    }

    public abstract class BaseAnimationComponent : MonoBehaviour {
        protected AnimationSettings _settingsInner;
        public string tweenName {
            get { return GetType().Name; }
        }
        protected virtual void tweenTo(float from, float to, iTween.EaseType easeType = iTween.EaseType.linear) {
            _settingsInner.target.SetActive(true);
            _settingsInner.isCompleted = false;
            enabled = true;
            // A zero time skips iTween and finishes through the subclass's forceComplete, which
            // puts the target in its end state.
            if(_settingsInner.time == 0f) {
                forceComplete();
                return;
            }

            if(_settingsInner.delay == 0f) {
                initTween(from, to, easeType);
            } else {
                // The delay is in seconds and is passed in milliseconds, so 0.25 becomes 250; the
                // this != null check skips the tween if the component was destroyed while waiting.
                TheGame.ioc.getClass<IScheduler>().schedule((int)(_settingsInner.delay * 1000),
                    x => {
                        if (this != null) {
                            initTween(from, to, easeType);
                        }
                    }, null);
            }
        }

        private void initTween(float from, float to, iTween.EaseType easeType) {
            iTween.ValueTo(gameObject,
                iTween.Hash("name", tweenName, "from", from, "to", to, "time", _settingsInner.time, "easeType",
                            easeType, "onStart", "tweenStart" + tweenName, "onUpdate", "tweenProgress" + tweenName,
                            "onComplete", "tweenComplete" + tweenName,
                            "ignoreTimescale", true));
        }

        protected void tweenComplete() {
            // The flag lives on the settings object, so onComplete fires at most once even when
            // both forceComplete and iTween's completion arrive.
            if(_settingsInner.isCompleted) {
                return;
            }
            if(_settingsInner.onComplete != null) {
                _settingsInner.onComplete();
            }
            _settingsInner.isCompleted = true;
            stop();
        }

        public virtual void forceComplete() {
            tweenComplete();
        }

        public void stop() {
            this.disableDestroy();
        }
    }
}
