/*
 * Server settings keyed by configuration name. Each configuration holds the lobby and file server
 * addresses, per-resource revision and checksum maps and a stat project name. The top-level
 * dictionaries start empty rather than null.
 */
using System.Collections.Generic;

namespace Data.Settings
{
	/// <summary>
	/// Конфигурации серверов по имени (Resources/Settings/server_configurations)
	/// </summary>
	public class PiratesServerSettings
	{
		public class Configuration
		{
			public string lobbyServer;
			public string fileServer;
			public Dictionary<string, string> resourceRevisions;
			public Dictionary<string, string> resourceChecksums;
			public string statProjectName;
		}

		public Dictionary<string, Configuration> configurations = new Dictionary<string, Configuration>();
		public Dictionary<string, string> resourcesBaseFolders = new Dictionary<string, string>();
		public string routerUrl;
		public string routePath;
	}
}
