/*
 * Loads client settings from JSON text files under Settings/ through storage, parses each into a
 * dictionary and merges it into a new object of the requested type. The constructor reads all five
 * files, then copies the server configuration name from local settings. The serverConfiguration
 * getter resolves that name against the loaded configurations lazily and caches the result.
 * mergeSettings later applies a diff on top of the loaded local settings.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using Core;
using Data.Settings;

namespace Platform
{
	/// <summary>
	/// Настройки клиента из файлов Resources/Settings
	/// </summary>
	public class Settings : ISettings
	{
		private const string LogTag = "Settings";
		private const string Folder = "Settings/";

		private readonly ILog _log;
		private readonly IStorage _storage;
		private readonly IJsonToDictionary _jsonToDictionary;
		private PiratesServerSettings.Configuration _serverConfiguration;

		public Settings(ILog log, IStorage storage, IJsonToDictionary jsonToDictionary)
		{
			_log = log;
			_storage = storage;
			_jsonToDictionary = jsonToDictionary;

			localSettings = readSettings<LocalSettings>("local_settings");
			serviceSettings = readSettings<ServiceSettings>("service_settings");
			serverConfigurations = readSettings<PiratesServerSettings>("server_configurations");
			sceneMap = readSettings<SceneMap>("scene_map");
			loadingLabels = readSettings<Dictionary<string, string>>("loading_labels");
			// This must come after local settings are read; if that file was missing, the name
			// comes from a default LocalSettings.
			serverConfigurationName = localSettings.serverConfigurationName;
		}

		public string serverConfigurationName { get; set; }

		public LocalSettings localSettings { get; private set; }
		public ServiceSettings serviceSettings { get; private set; }
		public PiratesServerSettings serverConfigurations { get; private set; }
		public SceneMap sceneMap { get; private set; }
		public Dictionary<string, string> loadingLabels { get; private set; }

		public PiratesServerSettings.Configuration serverConfiguration
		{
			get
			{
				PiratesServerSettings.Configuration configuration;
				// Resolution runs only while the cache is empty, so changing
				// serverConfigurationName later has no effect until serverConfiguration is set to
				// null.
				if (_serverConfiguration == null && serverConfigurationName != null)
				{
					// An unknown name leaves configuration null, so the getter returns null and
					// tries again on the next read.
					serverConfigurations.configurations.TryGetValue(serverConfigurationName, out configuration);
					_serverConfiguration = configuration;
				}
				return _serverConfiguration;
			}
			set { _serverConfiguration = value; }
		}

		public void mergeSettings(Dictionary<string, object> diff)
		{
			diff.mergeTo(localSettings);
		}

		public T readSettings<T>(string fileName) where T : class, new()
		{
			string text = _storage.readText(Folder + fileName);
			if (text == null)
			{
				_log.LogErrorFormat(LogTag, "Can't read settings '{0}'", fileName);
				// A missing file is logged and yields a default-constructed object, so the
				// constructor's properties are never null.
				return new T();
			}

			T settings = new T();
			Dictionary<string, object> data = _jsonToDictionary.parse(text);
			// Dictionary types such as loadingLabels are filled key by key through
			// mergeDictionary, and other types field by field through mergeObject.
			if (settings is IDictionary)
			{
				MergeObject.mergeDictionary(settings, data);
			}
			else
			{
				MergeObject.mergeObject(settings, data);
			}
			return settings;
		}
	}
}
