using Data.Battle;


namespace Data.Server
{
	#region ServerEvent

	/// <summary>
	/// Имена событий соединения с сервером
	/// </summary>
	public static class XEvent
	{
		/// <summary>
		/// Сервер авторизовал пользователя
		/// </summary>
		public const string AuthenticationDone = "XConnection.AuthenticationDone";

		/// <summary>
		/// Сервер отбил авторизацию
		/// </summary>
		public const string AuthenticationFailed = "XConnection.AuthenticationFailed";

		/// <summary>
		/// Соединение пользователя с сервером возобновлено после обрыва. Это не авторизация.
		/// </summary>
		public const string ConnectionRestored = "XConnection.ConnectionRestored";

		/// <summary>
		/// С сервера пришли какие-то данные, которые не являются ответом на запрос
		/// </summary>
		public const string ServerData = "XConnection.Data";

		/// <summary>
		/// Есть проблемы в работе сервера
		/// </summary>
		public const string ServerError = "XConnection.Error";

		/// <summary>
		/// These last three use a different prefix from the XConnection names above, so a listener
		/// matching on that prefix does not see them.
		/// </summary>
		public const string ServerConnected = "PiratesServer.Connected";

		/// <summary>
		/// A connection error here is a separate event from ServerError.
		/// </summary>
		public const string ServerConnectionError = "PiratesServer.ConnectionError";

		/// <summary>
		/// Closing the connection has its own event, apart from the error events.
		/// </summary>
		public const string ServerConnectionClosed = "PiratesServer.ConnectionClosed";
	}
	#endregion
}
