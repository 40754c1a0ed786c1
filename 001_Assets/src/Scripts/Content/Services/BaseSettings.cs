/*
 * Declares the settings facade: local, service and server configurations, a scene map, loading
 * labels and a dictionary-based merge.
 */
using System.Collections.Generic;
using Data.Settings;


namespace Core
{
	public interface ISettings
	{
		string serverConfigurationName { get; set; }

		LocalSettings localSettings { get; }
		ServiceSettings serviceSettings { get; }
		PiratesServerSettings serverConfigurations { get; }
		/// <summary>
		/// Settable, unlike the serverConfigurations collection it sits beside.
		/// </summary>
		PiratesServerSettings.Configuration serverConfiguration { get; set; }
        SceneMap sceneMap { get; }
        
        Dictionary<string, string> loadingLabels { get; }

        void mergeSettings(Dictionary<string, object> diff);

		/// <summary>
		/// The class, new() constraint limits T to reference types with a public parameterless
		/// constructor.
		/// </summary>
		T readSettings<T>(string fileName) where T : class, new();
	}
}
