/*
 * Extends the UI Button with pointer callbacks, single, double and hold events, a click sound, an
 * optional timer gate and color tinting of several graphics. Pointer down, up and exit feed press
 * state to a ClickCounter, and clicks feed its timing. Each of these is dropped while the button
 * is not interactable. Interactability also requires the assigned SafeTimeCounter to report safe.
 * Setting safeTimer re-checks at once and again once it becomes safe. State transitions tint every
 * registered graphic, using a per-graphic color block where one was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{
    public class ButtonExtended : Button
    {
        /// <summary>
        /// Sound key passed to AudioHelper on each click; customSound replaces it.
        /// </summary>
        [SerializeField]
        private string SoundName = "click";

        private LazyInjection<IHomeThreadHelper> _homeThread = new LazyInjection<IHomeThreadHelper>();
        /// <summary>
        /// All click and hold timing lives here; the click events below only forward subscriptions
        /// to it.
        /// </summary>
        private ClickCounter _clickCounter = new ClickCounter();

        public Action onDown;
        public Action onUp;
        public Action onEnter;
        public Action onExit;

        public event Action onClickSingle
        {
            add { _clickCounter.onClickSingle += value; }
            remove { _clickCounter.onClickSingle -= value; }
        }

        public event Action onClickDouble
        {
            add { _clickCounter.onClickDouble += value; }
            remove { _clickCounter.onClickDouble -= value; }
        }

        public event Action onHold
        {
            add { _clickCounter.onHold += value; }
            remove { _clickCounter.onHold -= value; }
        }

        public bool useLongHold
        {
            get { return _clickCounter.useLongHold; }
            set { _clickCounter.useLongHold = value; }
        }

        /// <summary>
        /// Raised when the pointer leaves after onHold already fired during this press.
        /// </summary>
        public event Action onHoldCancel;

        private SafeTimeCounter _safeTimer;

        public SafeTimeCounter safeTimer
        {
            get { return _safeTimer; }
            set
            {
                // Reassigning the same timer returns early, so no extra polling coroutine is
                // started.
                if (_safeTimer == value)
                {
                    return;
                }
                _safeTimer = value;
                validate();

                // The coroutine waits until the timer reports safe, then re-validates so the
                // button turns interactable without any other trigger.
                _homeThread.instance.executeCoroutine(validateAfterIsSafe());
            }
        }

        public bool isHeld
        {
            get { return _clickCounter.isHeld; }
        }

        public string customSound
        {
            set { SoundName = value; }
        }

        protected override void OnDestroy()
        {
            // Clearing the counter's callbacks means a click or hold check that is still scheduled
            // invokes nothing after the button is gone.
            _clickCounter.shutdown();
            base.OnDestroy();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (!IsInteractable())
            {
                return;
            }

            // Starts hold tracking; the matching release happens in OnPointerUp or OnPointerExit.
            _clickCounter.signalHold(true);

            if (onDown != null)
            {
                onDown();
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (!IsInteractable())
            {
                return;
            }

            _clickCounter.signalHold(false);

            if (onUp != null)
            {
                onUp();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // The sound plays before the interactability check, so a click on a gated button is
            // still heard.
            AudioHelper.playGUISounds(SoundName);

            if (!IsInteractable())
            {
                return;
            }

            _clickCounter.signalClicked();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            if (onEnter != null)
            {
                onEnter();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (onExit != null)
            {
                onExit();
            }

            // Leaving the button ends the hold just as a release would. wasHeld is read
            // afterwards, so onHoldCancel fires only if onHold had already run.
            _clickCounter.signalHold(false);

            if (_clickCounter.wasHeld && onHoldCancel != null)
            {
                onHoldCancel();
            }
        }

        public override bool IsInteractable()
        {
            // Any state refresh uses this combined check, so an unsafe timer shows the button as
            // disabled.
            return base.IsInteractable() && isSafe();
        }

        public void checkClickEventImmediately()
        {
            // Resolves a pending single click now instead of after the double-click window; it
            // does nothing when no double-click handler is set.
            _clickCounter.invokeCheckRunSingleClick();
        }

        private bool isSafe()
        {
            if (safeTimer != null && !safeTimer.isSafe)
            {
                return false;
            }
            return true;
        }

        private void validate()
        {
            // Dirty hack to recalculate interactable state.
            var desiredInteractable = isSafe();
            // Setting the opposite value first makes the next assignment a real change, which is
            // what makes Selectable refresh its visual state.
            interactable = !desiredInteractable;
            interactable = desiredInteractable;
        }

        private IEnumerator validateAfterIsSafe()
        {
            while (!isSafe())
            {
                // Unity's overloaded null check catches a destroyed button, ending the coroutine
                // instead of polling forever.
                if (this == null || gameObject == null)
                {
                    yield break;
                }

                yield return null;
            }
            validate();
        }

        protected List<Graphic> targetGraphics
        {
            get
            {
                // Created on first use and seeded with the inspector targetGraphic, so tinting
                // covers it plus any added graphics.
                if (_targetGraphics == null)
                {
                    _targetGraphics = new List<Graphic>();
                    _targetGraphics.addNotNull(targetGraphic);
                }

                return _targetGraphics;
            }
        }

        private List<Graphic> _targetGraphics;
        private Dictionary<Graphic, UnityEngine.UI.ColorBlock> _specialColors;

        public void addTargetGraphic(Graphic graphic)
        {
            targetGraphics.Add(graphic);
        }

        public void addTargetGraphic(Graphic graphic, UnityEngine.UI.ColorBlock specialColors)
        {
            targetGraphics.Add(graphic);
            if (_specialColors == null)
            {
                _specialColors = new Dictionary<Graphic, UnityEngine.UI.ColorBlock>();
            }
            // Dictionary.Add throws if the same graphic is registered twice with special colors.
            _specialColors.Add(graphic, specialColors);
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // Inactive objects skip transitions; only ColorTint and None are handled, and any
            // other transition type throws NotSupportedException.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            switch (transition)
            {
                case UnityEngine.UI.Selectable.Transition.ColorTint:
                {
                    ColorTween(state, instant);
                    break;
                }
                case UnityEngine.UI.Selectable.Transition.None:
                {
                    break;
                }
                default:
                {
                    throw new NotSupportedException();
                }
            }
        }

        private void ColorTween(SelectionState state, bool instant)
        {
            var targetColor = byState(colors, state);
            // Instant transitions use zero duration so the color snaps.
            var duration = (instant) ? 0f : colors.fadeDuration;
            for (var i = 0; i < targetGraphics.Count; ++i)
            {
                var g = targetGraphics[i];
                // Entries for graphics that have been destroyed are skipped.
                if (g == null)
                {
                    continue;
                }

                if (_specialColors != null && _specialColors.ContainsKey(g))
                {
                    var c = byState(_specialColors[g], state);
                    g.CrossFadeColor(c, duration, ignoreTimeScale: true, useAlpha: true);
                }
                else
                {
                    g.CrossFadeColor(targetColor, duration, ignoreTimeScale: true, useAlpha: true);
                }
            }
        }

        /// <summary>
        /// Picks the block's color for the state and scales it by colorMultiplier; for example,
        /// pressed (0.5,0.5,0.5,1) with multiplier 2 gives (1,1,1,2). Any other state falls back to
        /// black.
        /// </summary>
        private Color byState(UnityEngine.UI.ColorBlock colorBlock, SelectionState state)
        {
            Color color;
            switch (state)
            {
                case SelectionState.Normal:
                    color = colorBlock.normalColor;
                    break;

                case SelectionState.Highlighted:
                    color = colorBlock.highlightedColor;
                    break;

                case SelectionState.Pressed:
                    color = colorBlock.pressedColor;
                    break;

                case SelectionState.Disabled:
                    color = colorBlock.disabledColor;
                    break;

                default:
                    color = Color.black;
                    break;
            }
            return color * colorBlock.colorMultiplier;
        }
    }

}
