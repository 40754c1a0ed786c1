/*
 * Re-runs GUIUtils.initFontLocalization on this game object every time the localization service
 * reports a locale change or an update. The handlers are subscribed in Awake and removed in
 * OnDestroy, but only when the service instance is still available.
 */
using UnityEngine;

namespace GameGUI {
	public class GUIFontLocaleUpdater : MonoBehaviour {

		#region privates

		readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		#endregion

		#region mono
		void Awake() {
			_localization.instance.onLocaleChanged += update;
			_localization.instance.onUpdated += update;
		}

		void OnDestroy() {
			if (_localization.safeInstance != null) {
				_localization.safeInstance.onLocaleChanged -= update;
				_localization.safeInstance.onUpdated -= update;
			}
		}
		#endregion

		#region private helpers

		void update() {
			GUIUtils.initFontLocalization(gameObject);
		}
		#endregion
	}
}
