using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Помощники текста: чтение показанных чисел, вставка объектов в строку текста
	public static partial class GUIUtils
	{
		private static readonly Regex InjectMark = new Regex(@"\{(\d+)\}");

		// "1 250" -> "1250": число, показанное formatNumber с разделителями разрядов, снова читается int.TryParse
		public static string removeWhitespace(this string text)
		{
			return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
		}

		// Текст с метками {0}, {1}... выкладывается в ряд (layout group родителя textField) с позиции siblingIndex:
		// куски текста - копии textField, на месте метки {n} - объект objects[n]. Сам textField - образец, он скрывается.
		// Возвращает созданные копии (их уничтожает вызывающий при новом тексте).
		public static List<Text> injectObjects(Text textField, string text, List<Transform> objects, int siblingIndex)
		{
			var created = new List<Text>();
			// чётные части - текст, нечётные - номер объекта из метки
			string[] parts = InjectMark.Split(text);
			for (int i = 0; i < parts.Length; i++)
			{
				if (i % 2 == 1)
				{
					int index = int.Parse(parts[i]);
					if (index < objects.Count)
						objects[index].SetSiblingIndex(siblingIndex++);
					continue;
				}

				if (string.IsNullOrEmpty(parts[i]))
					continue;

				Text piece = Object.Instantiate(textField, textField.transform.parent, false);
				piece.text = parts[i];
				piece.gameObject.SetActive(true);
				piece.transform.SetSiblingIndex(siblingIndex++);
				created.Add(piece);
			}

			textField.gameObject.SetActive(false);
			return created;
		}
	}
}
