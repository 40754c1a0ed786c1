/*
 * Declares localization lookup, locale switching and update triggers, with events for updates and
 * for locale changes.
 */
using System.Collections.Generic;
using System;


namespace Data
{
	public interface ILocalization
	{
        event Action onUpdated;
        event Action onLocaleChanged;

        string currentLocale { get; }

		Dictionary<string, string> localesByPath(string keyPath);

		string localizedOrKey(params string[] keyParts);

		/// <summary>
		/// A single string argument binds here rather than to the params overload, since C# prefers
		/// the normal form over the expanded one.
		/// </summary>
		string localizedOrKey(string key);

		bool tryLocalize(string key, out string result);

		bool extractLocalizedStringFromMsg(string msg, out string result);

		void setLocale(string locale, bool forceLocal = false, bool fireEvent = true);
		/// <summary>
		/// A call such as setLocale(locale, true) binds to the overload above, because this one has
		/// no default for isGameIdInteractionRequired.
		/// </summary>
		void setLocale(string locale, bool notifyGameModel, bool isGameIdInteractionRequired, bool forceLocal = false);
		void update(bool forceLocal = false);
		void initLanguageModelUpdate();
		void setLocalizationSource(Platform.LocalizationSource source);
	}
}
