/*
 * Turns raw click and press/release signals into single-click, double-click and hold callbacks,
 * using timers on the injected scheduler. A click within 200 ms of the previous one fires
 * onClickDouble once per burst. A check scheduled 200 ms after a burst's first click fires
 * onClickSingle only if no double-click happened. A press schedules a hold check after 200 or 750
 * ms, and a release cancels it; once the hold has fired, wasHeld suppresses the click that
 * follows.
 */
using System;
using UnityEngine;

namespace GameGUI
{
    public class ClickCounter
    {
        private const int DOUBLE_CLICK_INTERVAL = 200;
        private const int HOLD_ACTIVATE_DURATION = 200;
        private const int HOLD_LONG_ACTIVATE_DURATION = 750;

        public Action onClickSingle;
        public Action onClickDouble;
        public Action onHold;

        private ISchedulerTask _currentCheckRunSingleClick;

        private DateTime? _lastClick;
        private DateTime? _holdStart;
        private bool _multipleClicked = false;

        private ISchedulerTask _checkRunHolding;

        private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();

        public bool isHeld
        {
            get { return _holdStart != null; }
        }

        public bool wasHeld { get; private set; }

        public bool useLongHold { get; set; }

        private int holdTime
        {
            get { return useLongHold ? HOLD_LONG_ACTIVATE_DURATION : HOLD_ACTIVATE_DURATION;  }
        }

        public void signalClicked()
        {
            // A click ending a hold that already fired is ignored; the next press resets wasHeld.
            if (wasHeld)
            {
                return;
            }

            // Without a double-click handler there is nothing to wait for, so the single click
            // fires at once.
            if (onClickDouble == null && onClickSingle != null)
            {
                onClickSingle();
                return;
            }

            if (_lastClick != null)
            {
                // Example: clicks at 0 and 150 ms fire onClickDouble once; a third click at 300 ms
                // is also within 200 ms and fires nothing; a click at 600 ms resets the burst.
                if ((DateTime.Now - _lastClick.Value).TotalMilliseconds < DOUBLE_CLICK_INTERVAL)
                {
                    if (!_multipleClicked && onClickDouble != null)
                    {
                        onClickDouble();
                    }
                    _multipleClicked = true;
                }
                else
                {
                    _multipleClicked = false;
                }
            }
            _lastClick = DateTime.Now;

            // Only one single-click check is pending at a time, scheduled from the burst's first
            // click; it reads _multipleClicked when it runs.
            if (_currentCheckRunSingleClick == null)
            {
                _currentCheckRunSingleClick = _scheduler.instance.schedule(DOUBLE_CLICK_INTERVAL, checkRunSingleClick, null);
            }
        }

        public void invokeCheckRunSingleClick()
        {
            if (onClickDouble == null)
            {
                return;
            }

            if (_currentCheckRunSingleClick != null)
            {
                _scheduler.instance.remove(_currentCheckRunSingleClick);
            }
            checkRunSingleClick(null);
        }

        public void signalHold(bool pressed)
        {
            if (pressed)
            {
                wasHeld = false;
                // A hold check is scheduled only if someone listens and none is pending.
                if (onHold != null && _checkRunHolding == null)
                {
                    _checkRunHolding = _scheduler.instance.schedule(holdTime, checkRunHolding, null);
                }
                _holdStart = DateTime.Now;
            }
            else
            {
                _holdStart = null;
                // Release cancels the pending hold check so a short press never fires onHold.
                _scheduler.instance.remove(_checkRunHolding);
                _checkRunHolding = null;
            }
        }

        public void shutdown()
        {
            // Pending scheduler tasks are not removed here; they find null callbacks and fire
            // nothing.
            onClickSingle = null;
            onClickDouble = null;
            onHold = null;
        }

        private void checkRunSingleClick(object dummy)
        {
            if (!_multipleClicked && onClickSingle != null)
            {
                onClickSingle();
            }
            _currentCheckRunSingleClick = null;
        }

        private void checkRunHolding(object dummy)
        {
            // isHeld is false after a release, so a check that still runs late does not fire.
            if (isHeld && onHold != null)
            {
                onHold();
                wasHeld = true;
            }
        }
    }
}
