using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Помощники, берущие настройки из GUIConstant: порядок канвасов, стандартные кнопки
	public static partial class GUIUtils
	{
		public static void sort(this Canvas canvas, GUIConstant.Sorting sorting)
		{
			canvas.overrideSorting = true;
			canvas.sortingOrder = (int)sorting;
		}

		// стандартная кнопка (GUIConstant.ButtonPrefabPath) с фоном sprite и надписью text
		public static Button createButton(Sprite sprite, string text)
		{
			var prefab = Resources.Load<GameObject>(GUIConstant.ButtonPrefabPath);
			var button = Object.Instantiate(prefab).GetComponent<Button>();
			button.GetComponent<Image>().sprite = sprite;

			var label = button.GetComponentInChildren<Text>(true);
			if (label != null)
				label.text = text;

			var labelTMPro = button.GetComponentInChildren<TextMeshProUGUI>(true);
			if (labelTMPro != null)
				labelTMPro.text = text;

			return button;
		}
	}
}
