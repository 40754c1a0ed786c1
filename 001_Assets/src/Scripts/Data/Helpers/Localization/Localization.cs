/*
 * Holds the game's texts for the current locale as a flat map from key to text. update reads the
 * locale's JSON from the downloaded storage. It falls back to the bundled resource when that text
 * is empty or forceLocal is set, then flattens nested objects into slash-joined keys. Every lookup
 * method only reads that map, so it reflects whatever the last update loaded. setLocale changes
 * currentLocale and reloads, so onUpdated fires before onLocaleChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Platform;

namespace Data
{
	/// <summary>
	/// Тексты игры по ключам вида "dialog/general/button/ok": словарь локали скачивается в хранилище
	/// (localization/{locale}.json), а пока его нет - берётся из ресурсов сборки (Localization/{locale})
	/// </summary>
	public class Localization : ILocalization
	{
		private const string LogTag = "Localization";
		private const string DownloadedPath = "localization/{0}.json";
		private const string LocalPath = "Localization/{0}";
		/// <summary>
		/// Matches a bracketed token with no brackets or whitespace inside, and group 1 is the key:
		/// "[dialog/x]" gives "dialog/x".
		/// </summary>
		private static readonly Regex MessageKey = new Regex(@"\[([^\[\]\s]+)\]");

		private readonly ILog _log;
		private readonly IWritableStorage _downloaded;
		private readonly IStorage _local;
		private readonly IJsonToDictionary _jsonToDictionary;
		private readonly IPlatformStuff _platform;
		/// <summary>
		/// Flat map filled by flatten; keys are full slash-joined paths.
		/// </summary>
		private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

		public Localization(ILog log, IWritableStorage downloaded, IStorage local, IJsonToDictionary jsonToDictionary, IPlatformStuff platform)
		{
			_log = log;
			_downloaded = downloaded;
			_local = local;
			_jsonToDictionary = jsonToDictionary;
			_platform = platform;
			currentLocale = platform.getCurrentLocale();
			// The constructor loads texts for the platform's locale at once, without raising
			// onLocaleChanged.
			update();
		}

		public event Action onUpdated;
		public event Action onLocaleChanged;

		public string currentLocale { get; private set; }

		public Dictionary<string, string> localesByPath(string keyPath)
		{
			// Trimming and then appending one slash makes "dialog/general" and "dialog/general/"
			// give the same prefix. The stored key "dialog/general/button/ok" comes back as
			// "button/ok".
			string prefix = keyPath.TrimEnd('/') + "/";
			return _texts.Where(text => text.Key.StartsWith(prefix)).ToDictionary(text => text.Key.Substring(prefix.Length), text => text.Value);
		}

		public string localizedOrKey(params string[] keyParts)
		{
			return localizedOrKey(string.Join("/", keyParts));
		}

		public string localizedOrKey(string key)
		{
			string result;
			return tryLocalize(key, out result) ? result : key;
		}

		public bool tryLocalize(string key, out string result)
		{
			// A null key is looked up as the empty string, because Dictionary.TryGetValue throws
			// on a null key.
			return _texts.TryGetValue(key ?? string.Empty, out result);
		}

		/// <summary>
		/// Сообщение сервера с ключами в квадратных скобках: "[dialog/x] 5" - ключи заменяются текстами
		/// </summary>
		public bool extractLocalizedStringFromMsg(string msg, out string result)
		{
			bool found = false;
			// Unknown keys keep their brackets, and found becomes true once any key is replaced:
			// "[dialog/x] 5" becomes the text of dialog/x followed by " 5". A null msg gives null
			// and false.
			result = msg == null ? null : MessageKey.Replace(msg, match =>
			{
				string text;
				if (!tryLocalize(match.Groups[1].Value, out text))
				{
					return match.Value;
				}
				found = true;
				return text;
			});
			return found;
		}

		public void setLocale(string locale, bool forceLocal = false, bool fireEvent = true)
		{
			// A null, empty or unchanged locale returns without reloading or raising events.
			if (string.IsNullOrEmpty(locale) || locale == currentLocale)
			{
				return;
			}

			currentLocale = locale;
			update(forceLocal);
			if (fireEvent && onLocaleChanged != null)
			{
				onLocaleChanged();
			}
		}

		// язык из аккаунта игрока на сервере (isGameIdInteractionRequired); notifyGameModel - сообщить о смене языка
		public void setLocale(string locale, bool notifyGameModel, bool isGameIdInteractionRequired, bool forceLocal = false)
		{
			// Only notifyGameModel is used here, passed on as the other overload's fireEvent flag.
			setLocale(locale, forceLocal, notifyGameModel);
		}

		// тексты перечитываются, когда скачаны данные
		public void initLanguageModelUpdate()
		{
			update();
		}

		public void setLocalizationSource(LocalizationSource source)
		{
			setLocale(source == LocalizationSource.Device ? _platform.getCurrentLocale() : _platform.getDefaultLocale());
		}

		public void update(bool forceLocal = false)
		{
			// forceLocal skips the downloaded file. An empty downloaded text also falls back to
			// the bundled one.
			string text = forceLocal ? null : _downloaded.readText(string.Format(DownloadedPath, currentLocale));
			if (string.IsNullOrEmpty(text))
			{
				text = _local.readText(string.Format(LocalPath, currentLocale));
			}

			// Old texts are cleared even when nothing loads, so a locale with no file makes every
			// lookup return its key.
			_texts.Clear();
			if (string.IsNullOrEmpty(text))
			{
				_log.LogErrorFormat(LogTag, "no texts for locale '{0}'", currentLocale);
			}
			else
			{
				flatten(_jsonToDictionary.parse(text), string.Empty);
			}

			if (onUpdated != null)
			{
				onUpdated();
			}
		}

		private void flatten(Dictionary<string, object> node, string prefix)
		{
			foreach (KeyValuePair<string, object> item in node)
			{
				if (item.Value is Dictionary<string, object>)
				{
					// A nested object adds its key and a slash to the prefix:
					// {"dialog":{"ok":"OK"}} stores "dialog/ok" = "OK". Null values are skipped,
					// and any other value is stored through ToString.
					flatten(item.Value as Dictionary<string, object>, prefix + item.Key + "/");
				}
				else if (item.Value != null)
				{
					_texts[prefix + item.Key] = item.Value.ToString();
				}
			}
		}
	}
}
