using System;

namespace Server.Rpc
{
	/// <summary>
	/// Один запрос к серверу авторизации: его ответ или ошибка остаются в контексте.
	/// </summary>
	public interface IRpcPandaServerContext
	{
		SocialApplication socialApplicationReply { get; }
		string error { get; }
		bool isError { get; }

		ICoroutineInstruction socialAuthentication(PandaRegistrationContext data);
		ICoroutineInstruction socialAuthentication(PandaRegistrationContext data, Action<SocialApplication> result, Action<string> error);
	}
}
