/*
 * Formats durations by splitting whole seconds into days, hours, minutes and seconds, then joining
 * the chosen parts with unit labels. Each public formatter picks which parts to keep and how to
 * round. join fetches a short or long label through localized. A label is cached only after a
 * successful lookup, so a fallback default is retried on the next call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Data;

namespace Common
{
	/// <summary>
	/// Длительности для интерфейса: единицы времени (дни, часы, минуты, секунды) из локализации "time/...",
	/// без перевода - короткие английские. reset() сбрасывает запомненные единицы (смена языка, перезапуск).
	/// </summary>
	public static class TimeFormatter
	{
		private enum Unit
		{
			Days,
			Hours,
			Minutes,
			Seconds,
		}

		/// <summary>
		/// All four label arrays are indexed by the Unit value, so their order must stay Days,
		/// Hours, Minutes, Seconds.
		/// </summary>
		private static readonly string[] ShortKeys = { "time/d", "time/h", "time/m", "time/s" };
		private static readonly string[] LongKeys = { "time/days", "time/hours", "time/minutes", "time/seconds" };
		private static readonly string[] ShortDefaults = { "d", "h", "m", "s" };
		private static readonly string[] LongDefaults = { "days", "hours", "minutes", "seconds" };
		/// <summary>
		/// A localized text for this key must keep the {0} slot for the duration.
		/// </summary>
		private const string LeftKey = "time/left";
		private const string LeftDefault = "{0} left";

		private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

		/// <summary>
		/// Must be called when labels change, since cached labels are otherwise kept for the
		/// process lifetime.
		/// </summary>
		public static void reset()
		{
			_cache.Clear();
		}

		// два старших ненулевых разряда: "1d 2h", "3m 15s"
		public static string formatTimeLong(this TimeSpan span)
		{
			List<KeyValuePair<Unit, long>> parts = split(span);
			if (parts.Count == 0)
			{
				// A zero or negative span has no parts and prints as "0s".
				return join(new List<KeyValuePair<Unit, long>> { new KeyValuePair<Unit, long>(Unit.Seconds, 0) }, false);
			}

			// Keeps the two largest non-zero units, e.g. 90061 s gives "1d 1h". Zero units are
			// skipped, so 3601 s gives "1h 1s".
			return join(parts.GetRange(0, Math.Min(2, parts.Count)), false);
		}

		public static string formatTimeLong(long seconds)
		{
			return formatTimeLong(TimeSpan.FromSeconds(seconds));
		}

		// один старший разряд; roundUp - неполный разряд считается целым
		public static string formatTimeShort(TimeSpan span, bool roundUp)
		{
			Unit unit = largestUnit(span);
			// Measures the whole span in its largest unit. Math.Round rounds half to even, so 5400
			// s (1.5 h) gives "2h" and 9000 s (2.5 h) also gives "2h". 3599 s gives "60m".
			double value = span.TotalSeconds / unitSeconds(unit);
			return join(unit, (long)(roundUp ? Math.Ceiling(value) : Math.Round(value)), false);
		}

		public static string formatTimeShort(long seconds, bool roundUp = false)
		{
			return formatTimeShort(TimeSpan.FromSeconds(seconds), roundUp);
		}

		public static string formatTimeShortRoundDown(TimeSpan span)
		{
			Unit unit = largestUnit(span);
			// Floors instead of rounding, so 5399 s gives "1h".
			return join(unit, (long)Math.Floor(span.TotalSeconds / unitSeconds(unit)), false);
		}

		// таймер: "02:03:04", с днями "1d 02:03:04"
		public static string formatTimeShortTimer(TimeSpan span)
		{
			if (span < TimeSpan.Zero)
			{
				span = TimeSpan.Zero;
			}

			// span.Hours is 0 to 23, so whole days go in a prefix only when present, e.g. 93784 s
			// gives "1d 02:03:04".
			string time = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
			return span.Days > 0 ? string.Format("{0} {1}", join(Unit.Days, span.Days, false), time) : time;
		}

		// одно слово: старший разряд полным названием, "3 days"
		public static string formatTimeOneWord(TimeSpan span)
		{
			Unit unit = largestUnit(span);
			return join(unit, (long)Math.Floor(span.TotalSeconds / unitSeconds(unit)), true);
		}

		// все ненулевые разряды полными названиями; секунды - только withSeconds или если больше ничего нет
		public static string formatTimeVerbose(TimeSpan span, bool withSeconds = false)
		{
			List<KeyValuePair<Unit, long>> parts = split(span);
			// Seconds are dropped only when other units remain, so 125 s gives "2 minutes" and 45
			// s gives "45 seconds".
			if (!withSeconds && parts.Count > 1)
			{
				parts.RemoveAll(part => part.Key == Unit.Seconds);
			}

			if (parts.Count == 0)
			{
				parts.Add(new KeyValuePair<Unit, long>(Unit.Seconds, 0));
			}

			return join(parts, true);
		}

		public static string formatTimeVerbose(long seconds, bool withSeconds = false)
		{
			return formatTimeVerbose(TimeSpan.FromSeconds(seconds), withSeconds);
		}

		// число дней (неполный день - целый)
		public static string formatTimeDays(int seconds)
		{
			// A partial day counts as a whole one, e.g. 90000 s gives "2 days", while 0 gives "0
			// days".
			return join(Unit.Days, (long)Math.Ceiling(seconds / (double)unitSeconds(Unit.Days)), true);
		}

		// "1h 5m left"
		public static string formatTimeLeft(TimeSpan span)
		{
			return string.Format(localized(LeftKey, LeftDefault), formatTimeLong(span));
		}

		private static List<KeyValuePair<Unit, long>> split(TimeSpan span)
		{
			long total = Math.Max(0L, (long)span.TotalSeconds);
			var parts = new List<KeyValuePair<Unit, long>>();
			// Units come in declaration order, largest first, and each takes whole units from the
			// remainder, so 3725 s yields 1h, 2m, 5s.
			foreach (Unit unit in Enum.GetValues(typeof(Unit)))
			{
				long value = total / unitSeconds(unit);
				total -= value * unitSeconds(unit);
				if (value > 0)
				{
					parts.Add(new KeyValuePair<Unit, long>(unit, value));
				}
			}
			return parts;
		}

		private static Unit largestUnit(TimeSpan span)
		{
			List<KeyValuePair<Unit, long>> parts = split(span);
			// An empty split, from a zero or negative span, falls back to seconds.
			return parts.Count > 0 ? parts[0].Key : Unit.Seconds;
		}

		private static long unitSeconds(Unit unit)
		{
			switch (unit)
			{
				case Unit.Days: return 86400;
				case Unit.Hours: return 3600;
				case Unit.Minutes: return 60;
				default: return 1;
			}
		}

		private static string join(List<KeyValuePair<Unit, long>> parts, bool verbose)
		{
			var result = new StringBuilder();
			foreach (KeyValuePair<Unit, long> part in parts)
			{
				if (result.Length > 0)
				{
					result.Append(' ');
				}
				result.Append(join(part.Key, part.Value, verbose));
			}
			return result.ToString();
		}

		private static string join(Unit unit, long value, bool verbose)
		{
			int index = (int)unit;
			return verbose
				? string.Format("{0} {1}", value, localized(LongKeys[index], LongDefaults[index]))
				: string.Format("{0}{1}", value, localized(ShortKeys[index], ShortDefaults[index]));
		}

		private static string localized(string key, string defaultValue)
		{
			string result;
			if (_cache.TryGetValue(key, out result))
			{
				return result;
			}

			// When the service is missing or lacks the key, the default is returned without
			// caching.
			ILocalization localization = TheGame.ioc.getClass<ILocalization>(true);
			if (localization == null || !localization.tryLocalize(key, out result))
			{
				return defaultValue;
			}

			_cache[key] = result;
			return result;
		}
	}
}
