namespace Data.Settings
{
	/// <summary>
	/// Ключи сторонних сервисов (Resources/Settings/service_settings)
	/// </summary>
	public class ServiceSettings
	{
		public string appsflyerDevKey;
		public string googlePublicKey;
		public string flogsServer;
	}
}
