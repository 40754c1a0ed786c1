using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Обрезка текста под размер, видимость в прокрутке, готовность диалога к действию
	public static partial class GUIUtils
	{
		private const string CutEnding = "...";

		// перевод текста локализатором окна (GUILocalized выше по иерархии)
		public static Text translate(this Text text, params object[] pathInjections)
		{
			return text.GetComponentInParent<GUILocalized>().translate(text, pathInjections);
		}

		// обрезает текст с многоточием, чтобы он влез по ширине: в заданную ширину эталона (LayoutElement),
		// иначе в ширину эталонного прямоугольника, иначе в свою; additionalCut - сколько ещё отнять
		public static void CutTextWidth(this Text text, float additionalCut, RectTransform etalon = null, LayoutElement etalonLayout = null)
		{
			float width;
			if (etalonLayout != null && etalonLayout.preferredWidth > 0f)
				width = etalonLayout.preferredWidth;
			else if (etalon != null)
				width = etalon.rect.width;
			else
				width = text.rectTransform.rect.width;
			width -= additionalCut;

			string full = text.text;
			if (text.preferredWidth <= width)
				return;

			for (int length = full.Length - 1; length >= 0; length--)
			{
				text.text = full.Substring(0, length) + CutEnding;
				if (text.preferredWidth <= width)
					break;
			}
		}

		// обрезает текст с многоточием, чтобы он влез по высоте своего прямоугольника
		public static void CutTextHeight(Text text)
		{
			float height = text.rectTransform.rect.height;
			string full = text.text;
			if (text.preferredHeight <= height)
				return;

			for (int length = full.Length - 1; length >= 0; length--)
			{
				text.text = full.Substring(0, length) + CutEnding;
				if (text.preferredHeight <= height)
					break;
			}
		}

		// лежит ли прямоугольник элемента целиком внутри видимой области прокрутки
		public static bool include(RectTransform viewport, RectTransform rect)
		{
			Rect outer = worldRect(viewport);
			Rect inner = worldRect(rect);
			return outer.Contains(inner.min) && outer.Contains(inner.max);
		}

		// диалог на экране и прошло безопасное время после показа (как для кнопки "назад" в GUIManager)
		public static bool checkActiveDialog(IGUIDialog dialog)
		{
			return dialog != null && dialog.isActive && dialog.safeTimer.isSafe;
		}

		// "gold" -> "Gold"
		public static string firstToUpper(this string value)
		{
			return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);
		}

		// длительность из настроек ("d.hh:mm:ss" или "hh:mm:ss") в секундах; 0, если не разобрать
		public static long lightConvertDate(string duration)
		{
			System.TimeSpan span;
			return System.TimeSpan.TryParse(duration, System.Globalization.CultureInfo.InvariantCulture, out span) ? (long)span.TotalSeconds : 0;
		}
	}
}
