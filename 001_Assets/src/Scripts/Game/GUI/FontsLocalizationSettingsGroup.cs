using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI {
	// Шрифты для группы языков (GUISettings.fontLocalizationSettings): какие шрифты ставить текстам и во сколько раз менять размер
	[Serializable]
	public class FontsLocalizationSettingsGroup {
		public List<string> locals = new List<string>();
		public List<FontsLocalizationPair> fontPairs = new List<FontsLocalizationPair>();
		public string defaultFont;
		public string font_TMPro;
		public string font_TMPro_resource;
		public bool tmproItalicPossible;
		public float fontSize = 1f;
	}
}
