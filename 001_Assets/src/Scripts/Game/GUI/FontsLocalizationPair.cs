using System;
using UnityEngine;

namespace GameGUI {
	// замена шрифта (FontsLocalizationSettingsGroup.fontPairs): текстам со шрифтом from - шрифт с именем toName
	[Serializable]
	public class FontsLocalizationPair {
		public Font from;
		/// <summary>
		/// The target font is named by a string, unlike from, which holds the Font itself.
		/// </summary>
		public string toName;
	}
}
