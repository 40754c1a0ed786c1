/*
 * Plain holder of the string fields sent for social login. It has no behavior, and every field
 * stays null until a caller fills it.
 */
namespace Server.Rpc
{
	/// <summary>
	/// Данные для входа через сервер авторизации (social/application).
	/// </summary>
	public class PandaRegistrationContext
	{
		public string url;
		public string id;
		public string environment;
		public string socialId;
		public string socialNickname;
		public string gameCenterAuthToken;
		public string playServicesAuthToken;
		public string pushToken;
		public string partner;
		public string appsFlyerId;
		public string deviceModel;
		public string clientUTC0Offset;
		public string version;
	}
}
