/*
 * Callback contract for social login: success yields a SocialApplication, failure an error string.
 */
using System;

namespace Server.Rpc
{
	public interface IRpcPandaServer
	{
		void socialAuthentication(PandaRegistrationContext data, Action<SocialApplication> onDone, Action<string> onError);
	}
}
