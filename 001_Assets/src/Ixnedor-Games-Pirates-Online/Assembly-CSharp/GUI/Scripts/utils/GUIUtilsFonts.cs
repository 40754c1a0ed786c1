using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Шрифты текстов по текущему языку (GUIFontLocalized)
	public static partial class GUIUtils
	{
		#region fonts
		// шрифты всех текстов под объектом - по текущему языку
		public static void initFontLocalization(GameObject root)
		{
			foreach (Text text in root.GetComponentsInChildren<Text>(true))
				text.gameObject.getOrAddComponent<GUIFontLocalized>().update(true);

			foreach (TextMeshProUGUI text in root.GetComponentsInChildren<TextMeshProUGUI>(true))
				text.gameObject.getOrAddComponent<GUIFontLocalized>().update(true);
		}

		// материал шрифта TMPro с обводкой: Fonts/<шрифт>_special
		public static Material getTMProSpecialMaterial(string fontName)
		{
			return Resources.Load<Material>("Fonts/" + fontName + "_special");
		}
		#endregion
	}
}
