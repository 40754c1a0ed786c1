/*
 * Base class for authentication providers. It holds the shared result state (a nullable
 * authenticated flag, the user, server data of any type and a timeout flag) with setters that only
 * subclasses can use. It also keeps the log and home-thread helper for them. Authenticating,
 * waiting, verification, logout and token lookup are left to subclasses.
 */
using System;
using UnityEngine;

namespace Platform.SocialStuff
{
	public abstract class AuthenticationProviderBase : IAuthenticationProvider
	{
		public bool? authenticated { get; protected set; }
		public SocialUser user { get; protected set; }
		//As generic as possible
		public object serverAuthenticationData { get; protected set; }
		public bool authenticationTimeout { get; protected set; }

		protected readonly ILog _log;
		protected readonly IHomeThreadHelper _homeThread;

		public AuthenticationProviderBase(ILog log, IHomeThreadHelper homeThread)
		{
			_log = log;
			_homeThread = homeThread;
		}

		public abstract void authenticate(Action onDone = null);
		public abstract IWaitWithTimeout waitForAuthentication(int timeoutMs);
		public abstract void getVerificationData(Action<object> onDone, Action<string> onError);
		public abstract void logout(Action onDone);
		public abstract string authenticationToken();
	}

}
