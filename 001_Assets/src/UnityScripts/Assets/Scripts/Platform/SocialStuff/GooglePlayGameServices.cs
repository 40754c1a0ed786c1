/*
 * Tracks sign-in state as the platform reports it. authenticate only reads whether the platform
 * says the player is signed in and then calls onDone; it does not start a sign-in. Verification
 * data and the token come from serverAuthenticationData, which nothing here sets. logout clears
 * the state locally.
 */
using System;
using GooglePlayGames;

namespace Platform.SocialStuff
{
	/// <summary>
	/// Вход через Google Play Games: пока платформа не подтвердила вход, игрок не вошёл
	/// </summary>
	public class GooglePlayGameServices : AuthenticationProviderBase
	{
		private const string LogTag = "GooglePlayGameServices";

		public GooglePlayGameServices(ILog log, IHomeThreadHelper homeThread)
			: base(log, homeThread)
		{
		}

		public override void authenticate(Action onDone = null)
		{
			authenticated = PlayGamesPlatform.Instance.IsAuthenticated();
			_log.LogFormat(LogTag, "authenticated: {0}", authenticated);
			if (onDone != null)
			{
				onDone();
			}
		}

		public override IWaitWithTimeout waitForAuthentication(int timeoutMs)
		{
			// Milliseconds become whole seconds, so 2500 ms gives 2.
			return new GameServicesWaitWithTimeout(timeoutMs / 1000, this);
		}

		public override void getVerificationData(Action<object> onDone, Action<string> onError)
		{
			// Compares with true because authenticated is nullable; null counts as not signed in.
			if (authenticated == true && serverAuthenticationData != null)
			{
				onDone(serverAuthenticationData);
			}
			else
			{
				onError("not authenticated");
			}
		}

		public override void logout(Action onDone)
		{
			authenticated = false;
			user = null;
			serverAuthenticationData = null;
			onDone();
		}

		public override string authenticationToken()
		{
			return serverAuthenticationData as string;
		}
	}
}
