/*
 * Links target GameObjects to localization paths, each of which can be keyed by a state string. It
 * can then write localized text into their Text or TextMeshProUGUI components. Paths come from the
 * serialized list and, optionally, from a JSON file under "localization-objects", which appends
 * extra state entries by object name. Awake subscribes to the localization events, then loads the
 * file, then runs the automatic update. A plain update retries only untranslated items, while a
 * locale change forces every eligible item again. Items with several paths or with "{0}"
 * placeholders are left to callers, who use the public translate and localized methods with a
 * state and format arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GameGUI.UniversalText;

namespace GameGUI {
	public class GUILocalized : MonoBehaviour {

		const string LogTag = "GUILocalized";
		/// <summary>
		/// A formatted path equal to this marker yields an empty string and counts as translated.
		/// </summary>
		const string Empty = "#empty";
		const string LoadPath = "localization-objects";

		[SerializeField]
		string file; // file path form local storage

		[SerializeField]
		List<Localizable> _localizedItems; // full list of localized items

		[SerializeField]
		List<Localizable> _localizedTabs; // list of TabButtons loads from awake

		#region injections
		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		#endregion

		#region public
		public List<Localizable> localizedItems { get { return _localizedItems; } }
		#endregion

		#region privates
		/// <summary>
		/// Joins the relative file name onto the "localization-objects" folder.
		/// </summary>
		string fullFilePath { get { return Platform.Storage.FileUtility.appendToPath(LoadPath, file); } }
		#endregion

		#region mono
		/// <summary>
		/// The file must be loaded before update, because the entries it adds change which items
		/// update will skip.
		/// </summary>
		void Awake() {
			_localization.instance.onUpdated += onLocalizationUpdated;
			_localization.instance.onLocaleChanged += onLocaleChanged;
			loadFromFile();
			update();
		}

		void OnDestroy() {
			_localization.instance.onUpdated -= onLocalizationUpdated;
			_localization.instance.onLocaleChanged -= onLocaleChanged;
		}

		void onLocalizationUpdated() {
			update();
		}

		void onLocaleChanged() {
			update(true);
		}
		#endregion

		#region cs settings from file
		/// <summary>
		/// The JSON is expected to map each state key to an object of target-object-name → path
		/// string. Every pair is appended to the Localizable whose target has that name. Read and
		/// parse failures stop the whole load. An unknown object name, or a state value that is not
		/// an object, is logged and skipped. State keys are stored as written, while lookups
		/// lowercase the requested state, so only lowercase keys can ever match.
		/// </summary>
		void loadFromFile() {
			if (string.IsNullOrEmpty(file)) {
				return;
			}

			string text = null;
			IWritableStorage iws = TheGame.ioc.createClass<IWritableStorage>();
			try {
				text = iws.readText(fullFilePath);
			} catch {
				fileLoadError("read file error");
				return;
			}

			if (string.IsNullOrEmpty(text)) {
				fileLoadError("empty json");
				return;
			}

			Dictionary<string, object> dic = null;
			Platform.JsonToDictionary jtd = new Platform.JsonToDictionary();
			try {
        dic = jtd.parse(text, false/*customParsing*/);
			} catch {
				fileLoadError("incorrect json");
				return;
			}

			if (dic == null || dic.Count == 0) {
				fileLoadError("empty dictionary");
				return;
			}

			IEnumerator<KeyValuePair<string, object>> en = dic.GetEnumerator();
			while (en.MoveNext()) {
				KeyValuePair<string, object> item = en.Current;
				Dictionary<string, object> locMap = item.Value as Dictionary<string, object>;

				if (locMap != null) {
					Dictionary<string, object>.Enumerator locEn = locMap.GetEnumerator();
					while (locEn.MoveNext()) {
						KeyValuePair<string, object> loc = locEn.Current;

						Localizable locItem = _localizedItems.Find(
							(e)=>e.target!=null && e.target.name == loc.Key);

						if (locItem != null) {
							locItem.localizationPaths.Add(
								new MultiLocalizablePaths() {
									state = item.Key,
									value = loc.Value as string
								}
							);
						} else {
							fileLoadError("no loc target <" + loc.Key + ">");
						}
					}
				} else {
					fileLoadError("incorrect item format for key <" + item.Key + ">");
				}
			}

		}

		void fileLoadError(string error) {
			_log.instance.LogErrorFormat(LogTag, "Error during load from file <{0}>: {1}", fullFilePath, error);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Main method of localization
		/// It checks all GUILocalizated items on the shcem
		/// </summary>
		void update(bool force = false) {
			if (_localizedItems == null || _localizedItems.Count == 0) {
				return;
			}

			for(int i=0, imax = _localizedItems.Count; i<imax; ++i) {
				var item = _localizedItems[i];

				if(item.localizationPaths == null || item.localizationPaths.Count == 0) {
					_log.instance.LogErrorFormat(LogTag, "game object '{0}' has no localization paths!", gameObject.name);
					continue;
				}


				if(item.localizationPaths.Count > 1 || (item.translated && !force)) {
					continue;
				}

				var mlp = item.localizationPaths[0];
				if(mlp.parametrized) {
					// progress could be translated on other code side, so skip this item
					continue;
				}

				if (string.IsNullOrEmpty(mlp.value)) {
					_log.instance.LogErrorFormat(LogTag, "missing localization path on '{0}'", item.target.name);
					continue;
				}

				// If neither component exists, tc stays null and innerTranslate logs instead of
				// writing.
				Component tc = item.target.GetComponent<Text>();

				//если Text не найден, ищем TextMeshProUGUI
				if (tc == null) {
					tc = item.target.GetComponent<TextMeshProUGUI>();
				}
				innerTranslate(null, tc);
			}
		}
		
		/// <summary>
		/// True only after a lookup for that object succeeded or hit the empty marker; the flag is
		/// not serialized, so it starts false on every load.
		/// </summary>
		public bool translated(GameObject targetGO) {
			Localizable lI = _localizedItems.Find((localizable) => localizable.target == targetGO);
			return lI != null && lI.translated;
		}
		/// <summary>
		/// Method for manual translation
		/// </summary>
		public void translate(TabButton target) {
			// Tabs are matched by the lowercased button name against the state of each tab entry's
			// first path, so "Shop" matches "shop"; every tab entry needs at least one path.
			string targetName = target.name;
			string loweredName = targetName.ToLower();
			Localizable lI = _localizedTabs.Find((Localizable item) => item.localizationPaths[0].state == loweredName);
			if (lI != null) {
				target.text.text = localized(lI.localizationPaths[0].value);
			} else {
				_log.instance.LogErrorFormat(LogTag, "missing localization for '{0}' tab", target.name);
			}
		}

		public TextMeshProUGUI translate(TextMeshProUGUI target, params object[] pathInjections) {
			innerTranslate(null, target, pathInjections);
			return target;
		}

		public Text translate(Text target, params object[] pathInjections) {
			innerTranslate(null, target, pathInjections);
			return target;
		}

		/// <summary>
		/// The state must be non-null because ToString is called on it.
		/// </summary>
		public TextMeshProUGUI translate(object state, TextMeshProUGUI target, params object[] pathInjections) {
			innerTranslate(state.ToString(), target, pathInjections);
			return target;
		}

		public Text translate(object state, Text target, params object[] pathInjections) {
			innerTranslate(state.ToString(), target, pathInjections);
			return target;
		}

		// localization ecxeprpts
		public string localized(string localizationPath) {
			// Hands off to localizedOrKey on the localization service.
			return _localization.instance.localizedOrKey(localizationPath);
		}

		public string localized(UnityEngine.Component target, params object[] pathInjections) {
			// The cast picks the private string-state overload, which means the entry with an
			// empty state is used.
			return localized(null as string, target.gameObject, pathInjections);
		}

		public string localized(object state, UnityEngine.Component target, params object[] pathInjections) {
			return localized(state.ToString(), target.gameObject, pathInjections);
		}

		#endregion

		#region private methods
		private void innerTranslate(string state, Component target, params object[] pathInjections) {
			if (target == null) {
				_log.instance.LogError(LogTag, "trying to localize non-existant game object");
				return;
			}
			string text = localized(state, target.gameObject, pathInjections);
			UniversalText.UniversalText.text(target, text);
		}

		/// <summary>
		/// The path is chosen by the lowercased state, or by an empty-state entry when no state is
		/// given. Any injections are then formatted in, so "ui.level_{0}" with 5 becomes
		/// "ui.level_5". A params call with no arguments passes an empty array, which leaves a
		/// placeholder-free value unchanged. Any lookup failure logs and returns null.
		/// </summary>
		private string localized(string state, GameObject targetGO, params object[] pathInjections) {
			Localizable lI = _localizedItems.Find((localizable) => localizable.target == targetGO);
			if (lI == null) {
				_log.instance.LogErrorFormat(LogTag, "missing localization info for game object '{0}' on game object '{1}'. Are you asking the right GUILocalized? Have you linked the right game object with text components?", targetGO.name, gameObject.name);
				return null;
			}
			var mlList = lI.localizationPaths;
			if(mlList == null || mlList.Count == 0) {
                _log.instance.LogErrorFormat(LogTag, "missing localization paths for '{0}' on game object '{1}'", lI.target.name, gameObject.name);
                return null;
			}

			string stateLowered = string.IsNullOrEmpty(state) ? string.Empty : state.ToLower();

			MultiLocalizablePaths mlp = string.IsNullOrEmpty(stateLowered) ? mlList.Find((path) => string.IsNullOrEmpty(path.state)) : mlList.Find((path) => path.state == stateLowered);
			if (mlp == null) {
				_log.instance.LogErrorFormat(LogTag, "localization path for state '{0}' for '{1}' on game object '{2}' not found",
					stateLowered, targetGO.name, gameObject.name);
				return null;
			}

			string locPath = pathInjections == null ? mlp.value : string.Format(mlp.value, pathInjections);

			if (string.CompareOrdinal(locPath, Empty) == 0) {
				lI.translated = true;
				return string.Empty;
			}

			string localized;
			// When tryLocalize fails, the flag stays false and the key itself is returned, so the
			// next non-forced update tries this item again.
			lI.translated = _localization.instance.tryLocalize(locPath, out localized);
			return lI.translated ? localized : locPath;
		}
		#endregion

		[Serializable]
		public class Localizable {
			[NonSerialized]
			public bool translated; // is manual translation was

			public GameObject target;
			public List<MultiLocalizablePaths> localizationPaths;
		}

		[Serializable]
		public class MultiLocalizablePaths {
			public string state;
			public string value;

			/// <summary>
			/// Only the literal "{0}" is checked; such paths need format arguments and are skipped
			/// by update.
			/// </summary>
			public bool parametrized { get { return value.Contains("{0}"); } }
		}
	}
}
