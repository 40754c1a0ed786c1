/*
 * Describes one timer bound to a Text or TextMeshProUGUI field, made of a mode, a UTC reference
 * time and, for the period mode, a length in seconds. The static factories build each mode for
 * either field type, and apply sets the text formatter and the completion callback. value computes
 * the span for a given moment, and show writes the formatted span into whichever field is set.
 * GUITimer calls show every frame and calls isCompleted to decide when to drop the timer and run
 * onComplete.
 */
using System;
using TMPro;
using UnityEngine.UI;

namespace GameGUI {
    // Таймер в текстовом поле: обратный отсчёт до момента, отсчёт от момента или отсчёт до конца текущего периода.
    // Значение на момент now даёт value(now); текст - format(value); по окончании отсчёта - onComplete.
    public class GUITimerSettings {
        public delegate string TimeSpanFormatFunc(TimeSpan span);

        private enum Mode {
            Countdown,
            FromStart,
            Period,
        }

        /// <summary>
        /// Reference point for fromStop, whose stopTime counts whole seconds from 1970-01-01 UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Mode _mode;
        /// <summary>
        /// Holds the countdown end, the FromStart start or the Period origin, always in UTC.
        /// </summary>
        private readonly DateTime _time;
        private readonly long _period;

        public Text text { get; private set; }
        public TextMeshProUGUI textTMPro { get; private set; }
        public TimeSpanFormatFunc format { get; private set; }
        public Action onComplete { get; set; }

        /// <summary>
        /// The default formatter is TimeSpan.ToString, which gives 00:01:30 for 90 seconds.
        /// </summary>
        private GUITimerSettings(Text text, TextMeshProUGUI textTMPro, Mode mode, DateTime time, long period = 0) {
            this.text = text;
            this.textTMPro = textTMPro;
            _mode = mode;
            _time = time;
            _period = period;
            format = span => span.ToString();
        }

        // обратный отсчёт seconds секунд от сейчас
        public static GUITimerSettings fromDuration(Text text, long seconds) {
            // The end is fixed at creation: seconds = 90 ends 90 seconds after this call, however
            // late the timer is registered.
            return new GUITimerSettings(text, null, Mode.Countdown, DateTime.UtcNow.AddSeconds(seconds));
        }

        public static GUITimerSettings fromDuration(TextMeshProUGUI text, long seconds) {
            return new GUITimerSettings(null, text, Mode.Countdown, DateTime.UtcNow.AddSeconds(seconds));
        }

        // обратный отсчёт до момента stopTime (unix-время, секунды)
        public static GUITimerSettings fromStop(Text text, long stopTime) {
            return new GUITimerSettings(text, null, Mode.Countdown, UnixEpoch.AddSeconds(stopTime));
        }

        public static GUITimerSettings fromStop(TextMeshProUGUI text, long stopTime) {
            return new GUITimerSettings(null, text, Mode.Countdown, UnixEpoch.AddSeconds(stopTime));
        }

        // время от момента start, без конца
        public static GUITimerSettings timeFromStartInfinite(Text text, DateTime start) {
            // ToUniversalTime treats a DateTime of Unspecified kind as local time.
            return new GUITimerSettings(text, null, Mode.FromStart, start.ToUniversalTime());
        }

        public static GUITimerSettings timeFromStartInfinite(TextMeshProUGUI text, DateTime start) {
            return new GUITimerSettings(null, text, Mode.FromStart, start.ToUniversalTime());
        }

        // отсчёт до конца текущего периода period секунд, периоды идут от момента start
        public static GUITimerSettings fromIncrementDuration(Text text, DateTime start, long period) {
            return new GUITimerSettings(text, null, Mode.Period, start.ToUniversalTime(), period);
        }

        public static GUITimerSettings fromIncrementDuration(TextMeshProUGUI text, DateTime start, long period) {
            return new GUITimerSettings(null, text, Mode.Period, start.ToUniversalTime(), period);
        }

        // текстовое поле - Text или TextMeshProUGUI
        public static GUITimerSettings fromDuration(UnityEngine.Component text, long seconds) {
            // A component of neither type leaves both fields null, so show writes nothing and
            // GUITimer drops the timer on its first tick.
            return new GUITimerSettings(text as Text, text as TextMeshProUGUI, Mode.Countdown, DateTime.UtcNow.AddSeconds(seconds));
        }

        public static GUITimerSettings fromStop(UnityEngine.Component text, long stopTime) {
            return new GUITimerSettings(text as Text, text as TextMeshProUGUI, Mode.Countdown, UnixEpoch.AddSeconds(stopTime));
        }

        public static GUITimerSettings fromIncrementDuration(UnityEngine.Component text, DateTime start, long period) {
            return new GUITimerSettings(text as Text, text as TextMeshProUGUI, Mode.Period, start.ToUniversalTime(), period);
        }

        /// <summary>
        /// Replaces both formatter and callback, so leaving out onComplete clears any earlier one.
        /// Returns this so it can be chained after a factory.
        /// </summary>
        public GUITimerSettings apply(TimeSpanFormatFunc format, Action onComplete = null) {
            this.format = format;
            this.onComplete = onComplete;
            return this;
        }

        public bool sameField(object textField) {
            // ReferenceEquals compares the objects themselves, and a null field never matches.
            return (text != null && ReferenceEquals(text, textField)) || (textTMPro != null && ReferenceEquals(textTMPro, textField));
        }

        public TimeSpan value(DateTime now) {
            switch (_mode) {
                case Mode.FromStart:
                    // Grows without limit and stays negative while start is in the future.
                    return now - _time;
                case Mode.Period:
                    // The cast truncates toward zero, so partial seconds are dropped.
                    long elapsed = (long)(now - _time).TotalSeconds;
                    // The double modulus keeps the remainder non-negative when elapsed is
                    // negative; period must be positive. Example with period 3600: elapsed 5000
                    // gives remainder 1400 and 2200 left, elapsed -100 gives remainder 3500 and
                    // 100 left, and elapsed 3600 gives a full 3600 rather than zero.
                    long left = _period - ((elapsed % _period) + _period) % _period;
                    return TimeSpan.FromSeconds(left);
                default:
                    var remaining = _time - now;
                    // A finished countdown stays at zero instead of going negative.
                    return remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
            }
        }

        public bool isCompleted(DateTime now) {
            // FromStart and Period timers never complete; they run until their field is destroyed
            // or the timer is removed.
            return _mode == Mode.Countdown && now >= _time;
        }

        // показывает значение на момент now
        public void show(DateTime now) {
            string shown = format(value(now));
            if (text != null)
                text.text = shown;
            if (textTMPro != null)
                textTMPro.text = shown;
        }
    }
}
