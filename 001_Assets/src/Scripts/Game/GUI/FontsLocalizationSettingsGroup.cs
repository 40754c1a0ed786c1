using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI {
	// Шрифты для группы языков (GUISettings.fontLocalizationSettings): какие шрифты ставить текстам и во сколько раз менять размер
	[Serializable]
	public class FontsLocalizationSettingsGroup {
		// замена шрифта: текстам со шрифтом from - шрифт с именем toName
		[Serializable]
		public class FontPair {
			public Font from;
			public string toName;
		}

		public List<string> locals = new List<string>();
		public List<FontPair> fontPairs = new List<FontPair>();
		public string defaultFont;
		public string font_TMPro;
		public string font_TMPro_resource;
		public bool tmproItalicPossible;
		public float fontSize = 1f;
	}
}
