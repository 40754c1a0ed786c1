/*
 * Draws a before fill and an after fill against one maximum, plus a text showing either the
 * building time added or boss health. load creates the widget under a parent only when the
 * reference is still null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
	/// <summary>
	/// Простая полоса прогресса итогов боя: время здания PvP (было, прибавилось за бой) или здоровье босса (было, стало, всего).
	/// </summary>
	public class ProgressPanelSimple : MonoBehaviour
	{
		private const string BossFormat = "{0}/{1}";
		private const string TimeAddedFormat = "+{0}";

		[SerializeField]
		private Image _fillBefore;
		[SerializeField]
		private Image _fillAfter;
		[SerializeField]
		private Text _valueText;

		public static void load(Transform parent, ref ProgressPanelSimple panel)
		{
			if (panel == null)
			{
				panel = TheGame.ioc.getClass<IGUILoader>().loadWidget<ProgressPanelSimple>(parent);
			}
		}

		public void setBuildingProgressReceived(int overallTime, int oldTime, int additionalTime)
		{
			// For example, overall 3600, old 1800 and added 900 give fills 0.5 and 0.75 and the
			// text "+15:00".
			setFill(overallTime, oldTime, oldTime + additionalTime);
			_valueText.text = string.Format(TimeAddedFormat, formatTime(additionalTime));
		}

		public void setBossProgress(int initialValue, int currentValue, int maxValue)
		{
			// The max comes last here but is passed first to setFill. For example, initial 800,
			// current 500 and max 1000 give fills 0.8 and 0.5 and "500/1000".
			setFill(maxValue, initialValue, currentValue);
			_valueText.text = string.Format(BossFormat, currentValue, maxValue);
		}

		private void setFill(int max, int before, int after)
		{
			_fillBefore.fillAmount = max > 0 ? (float)before / max : 0f;
			_fillAfter.fillAmount = max > 0 ? (float)after / max : 0f;
		}

		private static string formatTime(int seconds)
		{
			TimeSpan time = TimeSpan.FromSeconds(seconds);
			// For example, 3725 seconds gives "1:02:05" and 125 gives "2:05". Whole days stay in
			// the hours, so 90000 gives "25:00:00".
			return time.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
				: string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
		}
	}
}
