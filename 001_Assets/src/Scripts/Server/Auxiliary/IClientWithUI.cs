using System;
using System.Collections.Generic;

namespace Server.Auxiliary
{
	/// <summary>
	/// Отправка сообщений серверу с блокировкой ввода до ответа.
	/// </summary>
	public interface IClientWithUI
	{
		bool pendingOperation { get; }

		void endUIBlock();

		void sendWithUIBlock(Data.Server.SMBase message, Action<string, Dictionary<string, object>> onDone,
			Action<string> onError, bool filterResponse = false);

		void sendWithUIBlock(Data.Server.SMBase message, Action<ServerAnswer> onDone, bool filterResponse = false);
	}
}
