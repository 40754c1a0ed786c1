/*
 * Base behaviour for timed battle gestures. A caller sets the meta and the time, then calls
 * startGesture. A subclass reports a success coefficient through gestureComplete, which shows a
 * graded result and raises onGestureComplete. The _isActive flag gates completion and data events,
 * so anything reported before startGesture, or after stopGesture or resetGesture, is dropped.
 * Timing reads either scaled game time or real time depending on the meta, and entries in the
 * battle parameters can override the serialized duration. Hiding is reported through
 * onHideComplete, and the gesture passes itself so listeners can tell which gesture finished.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Data.Battle;
using GameGUI;
using System.Collections.Generic;
using System;
using TMPro;

namespace Game.Battle
{
    [ExecuteInEditMode]
    public abstract class Gesture : MonoBehaviour, ISpecialGesture
    {
        /// <summary>
        /// Result grades from worst to best; their names also serve as localization keys and
        /// Animator trigger names in showGestureResult.
        /// </summary>
        public enum ClickResult {
            Weak,
            Normal,
            Good,
            Great
        }

        private GUILocalized _localization;
        /// <summary>
        /// Looked up lazily and cached; showGestureResult reads it only when a result text is
        /// assigned.
        /// </summary>
        public GUILocalized localization {
            get {
                if (this._localization == null) {
                    this._localization = this.GetComponent<GUILocalized>();
                }
                return this._localization;
            }
        }

        [SerializeField]
        protected Animator _animator;
        [SerializeField]
        private TextMeshProUGUI _resultText;

        protected const float ShowGestureTime = 0.2f;
        protected const float HideGestureTime = 0.2f;

        public event Action<float> onGestureComplete;
        public event Action<System.Object> onGestureData;
        public event Action<ISpecialGesture> onHideComplete;

        public ParticleSystem successEffect;
        public ParticleSystem failEffect;
        public float gestureDuration;

        protected bool _isActive;
        public bool isActive {
            get { return _isActive; }
        }
        public float getDefaultDuration {
            get { return gestureDuration; }
        }

        protected float _gestureStartTime;
        protected float _gestureTime;
        protected bool _gestureIsPaused;

        protected Data.Battle.GestureChangedMeta _meta;

        private RectTransform _gestureRectTransform;
        /// <summary>
        /// Upper bounds for grading a success coefficient: a value below a grade's bound gets that
        /// grade, checked from Weak upward. The Great entry is not read by that check, since
        /// anything at or above 0.9 is Great.
        /// </summary>
        protected readonly Dictionary<ClickResult, float> ClickSuccessMap = new Dictionary<ClickResult, float> {
            { ClickResult.Weak, 0.1f },
            { ClickResult.Normal, 0.5f },
            { ClickResult.Good, 0.9f },
            { ClickResult.Great, 1f }
        };

        /// <summary>
        /// Uses scaled Time.time when the meta asks for Unity time, otherwise real time, which
        /// keeps advancing while the time scale is zero. It reads _meta, so setMeta needs to run
        /// before startGesture.
        /// </summary>
        protected float currentTime {
            get {
                if (this._meta.useUnityTime) {
                    return Time.time;
                }
                return Time.realtimeSinceStartup;
            }
        }

        protected float timeSinceGestureStart {
            get { return this.currentTime - this._gestureStartTime; }
        }

        public RectTransform gestureRectTransform {
            get {
                // The this != null test uses Unity's overloaded comparison, so once the object is
                // destroyed no component lookup is attempted and the cached value is returned as
                // it stands.
                if (this != null && this._gestureRectTransform == null) {
                    this._gestureRectTransform = this.GetComponent<RectTransform>();
                }
                return this._gestureRectTransform;
            }
        }

        public ParticleSystem successParticle {
            get { return this.successEffect; }
        }

        public ParticleSystem failParticle {
            get { return this.failEffect; }
        }

        /// <summary>
        /// Looks up the entry for this gesture type in the shared battle parameters; a missing
        /// entry or a null duration keeps the serialized gestureDuration.
        /// </summary>
        protected virtual void updateSettings(string gestureType) {
            BattleParametersData settings = TheGame.ioc.getClass<IBattleParameters>().parameters;
            if (!settings.gestures.ContainsKey(gestureType)) {
                return;
            }
            GestureSettings currentGestureSettings = settings.gestures[gestureType];
            if (currentGestureSettings.duration != null) {
                this.gestureDuration = (float)currentGestureSettings.duration;
            }
        }

        protected virtual void Update()
        {
        }

        public virtual void setParameters(System.Object parameters)
        {
        }

        public virtual void setMeta(Data.Battle.GestureChangedMeta meta)
        {
            _meta = meta;
        }

        public virtual void setGestureTime(float time)
        {
            _gestureTime = time;
        }

        public virtual void startGesture()
        {
            _isActive = true;

            _gestureStartTime = currentTime;
            _gestureIsPaused = false;
        }

        protected virtual void gestureComplete(float successCoef)
        {
            // Completion is ignored unless the gesture was started; the flag is not cleared here.
            if (!_isActive)
                return;

            showGestureResult(successCoef);
            if (onGestureComplete != null) onGestureComplete(successCoef);
        }

        protected virtual void gestureData(System.Object obj)
        {
            if (!_isActive)
                return;

            if (onGestureData != null) onGestureData(obj);
        }

        public virtual void stopGesture()
        {
            // The GameObject is deactivated even when the gesture was not active, but
            // onHideComplete fires only for an active gesture, and it fires before the flag is
            // cleared.
            gameObject.SetActive(false);
            if (!_isActive)
                return;

            hideComplete();
            
            _isActive = false;
        }

        public virtual void resetGesture()
        {
            // Clears the flag without deactivating the object or raising onHideComplete.
            _isActive = false;
        }

        public virtual void Clear()
        {
        }

        public virtual void showGestureResult(float successMod)
        {
            // For example, 0.05 gives Weak, 0.3 gives Normal, 0.6 gives Good and 0.95 gives Great.
            ClickResult res = successMod < ClickSuccessMap[ClickResult.Weak] ? ClickResult.Weak :
                    successMod < ClickSuccessMap[ClickResult.Normal] ? ClickResult.Normal :
            successMod < ClickSuccessMap[ClickResult.Good] ? ClickResult.Good : ClickResult.Great;
            if (this._resultText != null) {
                this._resultText.text = this.localization.localized(res.ToString(), this._resultText);
            }
            // This runs as a coroutine, so the GameObject must be active when it is called.
            StartCoroutine(this.showResultAnimation(res));
        }

        private System.Collections.IEnumerator showResultAnimation(Gesture.ClickResult result) {
            // Waits one frame before setting the trigger named after the grade.
            yield return null;
            if (this._animator != null) {
                this._animator.SetTrigger(result.ToString());
            }
        }

        public virtual void animateShow() {
            if (this._animator != null) {
                this._animator.Play("Appearance");
            }
        }

        public virtual void animateHide() {
            // No animation is played; listeners are told at once that the hide finished.
            hideComplete();
        }

        void hideComplete() {
            if (this.onHideComplete != null) {
                this.onHideComplete(this);
            }
        }

        public void pause()
        {
            // Only sets the flag; any effect depends on subclasses checking _gestureIsPaused.
            _gestureIsPaused = true;
        }

        public void resume()
        {
            _gestureIsPaused = false;
        }
    }
}
