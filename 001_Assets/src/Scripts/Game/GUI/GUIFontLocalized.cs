/*
 * Swaps the font and scales the font sizes of the Text or TextMeshProUGUI component on the same
 * object to suit the current locale. It uses the first FontsLocalizationSettingsGroup whose locale
 * list contains that locale. Before the first change, it takes a snapshot of the component's own
 * font, sizes and outline. Every later scaling starts from that snapshot, so repeated locale
 * switches do not compound. When no group matches, the snapshot is written back and then dropped.
 * A Text component takes precedence when both kinds are present.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GameGUI {
	public class GUIFontLocalized : MonoBehaviour {
		#region privates

		/// <summary>
		/// Serialized as well, so a saved true value makes the non-forced call in Awake return
		/// early.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private bool _updated;

		readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
		
		[SerializeField]
		bool _initOnAwake = true;

		/// <summary>
		/// Snapshot of the component's values before localization; null until the first matching
		/// group is applied, and again after a restore.
		/// </summary>
		Settings _currentSettings;

		bool firstUpdate { get { return !_updated; } }
		#endregion

		#region mono
		void Awake() {
			if (_initOnAwake) {
				update(false);
			}
		}
		#endregion

		#region public methods

		/// <summary>
		/// Does nothing after the first successful run unless forced. It reads the current locale
		/// from the localization service and applies it, then marks the component as updated.
		/// </summary>
		public void update(bool forced = false) {
			if (_updated && !forced) { 
				return;
			}

			Data.ILocalization locManager = TheGame.ioc.getClass<Data.ILocalization>(false);
			string curLoc = locManager.currentLocale;
			updateImpl(curLoc);

			_updated = true;
		}
		#endregion


		#region private methods
		/// <summary>
		/// The snapshot is taken only when none exists, so the sizes are scaled from the original
		/// values. For example, with an original size of 20, a group factor of 1.2 gives 24.
		/// Switching to a group with 0.9 then gives 18 from 20, not from 24.
		/// </summary>
		private void updateImpl(string curLoc) {
			var settings = getSettings(curLoc);
			if (settings == null) {
				restoreDefaultSettings(_currentSettings);
				_currentSettings = null;
				return;
			}

			Text text = GetComponent<Text>();

			if (text != null) {
				if (_currentSettings == null) {
					_currentSettings = new Settings(text);
				}
				initTextUI(curLoc, text, settings);
			} else {
				TextMeshProUGUI tmpro = GetComponent<TextMeshProUGUI>();
				if (tmpro != null) {
					if (_currentSettings == null) {
						_currentSettings = new Settings(tmpro);
					}
					initTMPro(curLoc, tmpro, settings);
				}
			} 
		}

		/// <summary>
		/// Only the kind of component that is found gets restored; a null snapshot means nothing
		/// was ever changed.
		/// </summary>
		private void restoreDefaultSettings(Settings oldSettings) {
			if (oldSettings == null) {
				return;
			}

			Text text = GetComponent<Text>();
			if (text != null) {
				restoreDefaultSettingsTextUI(text, oldSettings);
				return;
			}

			TextMeshProUGUI tmpro = GetComponent<TextMeshProUGUI>();
			if (tmpro != null) {
				restoreDefaultSettingsTMPro(tmpro, oldSettings);
				return;
			}
        }

		private void restoreDefaultSettingsTextUI(Text text, Settings oldSettings) {
			text.font = oldSettings.font;
			text.fontSize = oldSettings.fontSize;
			text.resizeTextMaxSize = oldSettings.maxFontSize;
			text.resizeTextMinSize = oldSettings.minFontSize;
		}

		/// <summary>
		/// The sizes come back as the truncated ints taken in the snapshot.
		/// </summary>
		private void restoreDefaultSettingsTMPro(TextMeshProUGUI tmpro, Settings oldSettings) {
			tmpro.font = oldSettings.fontTMPro;
			tmpro.fontSize = oldSettings.fontSize;
			tmpro.fontSizeMax = oldSettings.maxFontSize;
			tmpro.fontSizeMin = oldSettings.minFontSize;
		}

		private FontsLocalizationSettingsGroup getSettings(string loc) {
			var settings = GUIConstant.settings.fontLocalizationSettings.Find(e => e.locals.Contains(loc));
			return settings;
		}

		/// <summary>
		/// The font pair is matched against the font currently on the component; without a match,
		/// the group's default font name is used. If no font loads from
		/// "Fonts/&lt;locale&gt;/&lt;name&gt;", the method returns before touching any sizes.
		/// </summary>
		private void initTextUI(string curLoc, Text text, FontsLocalizationSettingsGroup settings) {
			FontsLocalizationPair pair = null;
			if (settings.fontPairs != null) {
				pair = settings.fontPairs.Find(e=>e.from==text.font);
			}
			Font font = getFont(curLoc, pair != null ? pair.toName : settings.defaultFont);
			if(font == null) {
				return;
			}
			text.font = font;

			text.fontSize = Mathf.RoundToInt(_currentSettings.fontSize * settings.fontSize);
			text.resizeTextMaxSize = Mathf.RoundToInt(_currentSettings.maxFontSize * settings.fontSize);
			text.resizeTextMinSize = Mathf.RoundToInt(_currentSettings.minFontSize * settings.fontSize);
		}

		/// <summary>
		/// The font is always replaced, even by a null result. The outline material is swapped only
		/// when the original component had a positive outline width, and the captured outline
		/// colour is then reapplied to the new material. Italic is stripped when the group
		/// disallows it.
		/// </summary>
		private void initTMPro(string curLoc, TextMeshProUGUI text, FontsLocalizationSettingsGroup settings) {
			text.font = getTMProAsset(curLoc, settings.font_TMPro, settings.font_TMPro_resource);
			if (_currentSettings.outlineWidth > 0) {
				Material m = GUIUtils.getTMProSpecialMaterial(text.font.name);
				if (m != null) {
					text.fontMaterial = m;
					text.fontMaterial.SetColor(ShaderUtilities.ID_OutlineColor, _currentSettings.outlineColor);
				}
			}
			if (!settings.tmproItalicPossible && (text.fontStyle & FontStyles.Italic) > 0) {
				text.fontStyle = text.fontStyle & ~FontStyles.Italic;
			}

			text.fontSize = Mathf.RoundToInt(_currentSettings.fontSize * settings.fontSize);
			text.fontSizeMax = Mathf.RoundToInt(_currentSettings.maxFontSize * settings.fontSize);
			text.fontSizeMin = Mathf.RoundToInt(_currentSettings.minFontSize * settings.fontSize);
		}

		private Font getFont(string curLoc, string fontName) {
			return _resourceManager.instance.getResource<Font>(string.Format("Fonts/{0}/{1}", curLoc, fontName));
		}

		/// <summary>
		/// It tries the locale folder first, then falls back to "Fonts/&lt;resource name&gt;"
		/// without a locale.
		/// </summary>
		private TMPro.TMP_FontAsset getTMProAsset(string curLoc, string fontName, string fontNameResource) {
			var asset = _resourceManager.instance.getResource<TMPro.TMP_FontAsset>(
				string.Format("Fonts/{0}/{1}", curLoc, fontName));

			if (asset == null) {
				asset = _resourceManager.instance.getResource<TMPro.TMP_FontAsset>(string.Format("Fonts/{0}", fontNameResource));
			}
			return asset;
		}
		#endregion
		/// <summary>
		/// Values captured from one component; the Text constructor leaves the TMPro font and
		/// outline at their defaults.
		/// </summary>
		public class Settings {
			public Font font;
			public TMP_FontAsset fontTMPro;
			public int fontSize;
			public int maxFontSize;
			public int minFontSize;
			public float outlineWidth;
			public Color outlineColor;

			public Settings(Text text) {
				font = text.font;
				fontSize = text.fontSize;
				maxFontSize = text.resizeTextMaxSize;
				minFontSize = text.resizeTextMinSize;
			}

			/// <summary>
			/// TMPro sizes are floats and are truncated by the int cast, so 36.7 is stored as 36.
			/// </summary>
			public Settings(TextMeshProUGUI tmpro) {
				fontTMPro = tmpro.font;
				fontSize = (int) tmpro.fontSize;
				maxFontSize = (int)tmpro.fontSizeMax;
				minFontSize = (int)tmpro.fontSizeMin;
				outlineWidth = tmpro.outlineWidth;
				outlineColor = tmpro.outlineColor;
			}
		}
	}
}
