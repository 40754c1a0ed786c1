/*
 * Contract for a social sign-in provider: nullable sign-in state, the user and server data, plus
 * callback-based authenticate, verification and logout.
 */
using System;

namespace Platform.SocialStuff
{
	/// <summary>
	/// Вход через социальную платформу (Google Play Games)
	/// </summary>
	public interface IAuthenticationProvider
	{
		bool? authenticated { get; }
		SocialUser user { get; }
		object serverAuthenticationData { get; }
		bool authenticationTimeout { get; }

		void authenticate(Action onDone = null);
		IWaitWithTimeout waitForAuthentication(int timeoutMs);
		void getVerificationData(Action<object> onDone, Action<string> onError);
		void logout(Action onDone);
		string authenticationToken();
	}
}
