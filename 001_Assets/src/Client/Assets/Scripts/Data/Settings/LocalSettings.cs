namespace Data.Settings
{
	/// <summary>
	/// Настройки сборки: версия клиента, выбранная конфигурация серверов и прочее (Resources/Settings/local_settings)
	/// </summary>
	public class LocalSettings
	{
		public string serverConfigurationName;
		public string clientVersion;
		public string clientTimeOffset;
		public bool remoteStateEnabled;
		public string remoteStateHost;
		public int resourcesRetryCount;
	}
}
