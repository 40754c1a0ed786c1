/*
 * Sets up the Facebook SDK and forwards game milestones to it. init subscribes four dispatcher
 * events and calls initFacebook, which runs again on application resume and does nothing unless
 * isAutoServer is true. AppLinkCallback and FetcherDeepLink log a link result and raise
 * onGetApplink or onGetDeffered with the URL reduced by getLink. Event handlers send only on a
 * production server and swallow exceptions.
 */
using Core;
using Facebook.Unity;
using Game;

namespace Initializers
{
	public static class FacebookInitialization
	{
		private static LazyInjection<IGameController> _gameController = new LazyInjection<IGameController>();

		public static event System.Action<string> onGetApplink;

		public static event System.Action<string> onGetDeffered;

		public static void init()
		{
			TheGame.ioc.getClass<IEventDispatcher>().addEventListener("tutorial_complete", onTutorialComplete);
			TheGame.ioc.getClass<IEventDispatcher>().addEventListener("intro_complete", onIntroComplete);
			TheGame.ioc.getClass<IEventDispatcher>().addEventListener("region_complete", onRegionComplete);
			TheGame.ioc.getClass<IEventDispatcher>().addEventListener("custom_thirdparty_events", onCustomEvent);
			initFacebook();
		}

		[OnApplicationResume]
		private static void onApplicationResumeHandler()
		{
			initFacebook();
		}

		public static void initFacebook()
		{
			if (!_gameController.instance.isAutoServer())
			{
				return;
			}
			// When the SDK is already initialized, as after an earlier init, only ActivateApp is
			// called; otherwise ActivateApp waits for the FB.Init completion callback.
			if (FB.IsInitialized)
			{
				ILog log = TheGame.ioc.getClass<ILog>();
				log.Log("Facebook", "Facebook initialized");
				FB.ActivateApp();
				return;
			}
			ILog log2 = TheGame.ioc.getClass<ILog>();
			log2.Log("Facebook", "Facebook initialized");
			FB.Init(delegate
			{
				log2.Log("Facebook", "Facebook init complete");
				FB.ActivateApp();
			});
		}

		private static void AppLinkCallback(IAppLinkResult result)
		{
			ILog log = TheGame.ioc.getClass<ILog>();
			if (!string.IsNullOrEmpty(result.Url))
			{
				log.LogFormat("Facebook", "FB Applink: {0}", result.Url);
			}
			else
			{
				log.Log("Facebook", "FB Applink is null");
			}
			if (FacebookInitialization.onGetApplink != null)
			{
				FacebookInitialization.onGetApplink(getLink(result.Url));
			}
		}

		/// <summary>
		/// Follows the same flow as AppLinkCallback but raises onGetDeffered; a null Url passes
		/// through getLink and reaches listeners as null.
		/// </summary>
		private static void FetcherDeepLink(IAppLinkResult result)
		{
			ILog log = TheGame.ioc.getClass<ILog>();
			if (!string.IsNullOrEmpty(result.Url))
			{
				log.LogFormat("Facebook", "FB Fetcher Link: {0}", result.Url);
			}
			else
			{
				log.Log("Facebook", "FB Fetcher Link is null");
			}
			if (FacebookInitialization.onGetDeffered != null)
			{
				FacebookInitialization.onGetDeffered(getLink(result.Url));
			}
		}

		private static string getLink(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return url;
			}
			if (!url.StartsWith("pirates://"))
			{
				return string.Empty;
			}
			int num = url.IndexOf("?");
			if (num != -1)
			{
				url = url.Substring(0, num);
				url = url.Replace("://", "_");
				url = url.Replace("/", "_");
				return url;
			}
			return url;
		}

		/// <summary>
		/// The parsed level becomes the event's numeric value, so "12" logs
		/// fb_mobile_level_achieved with 12; null or non-numeric input sends nothing.
		/// </summary>
		private static void onLevelUp(object levelObj)
		{
			try
			{
				int result = 0;
				if (levelObj != null && int.TryParse(levelObj.ToString(), out result))
				{
					TheGame.ioc.getClass<ILog>().LogFormat("Facebook", "Level up: {0}", result);
					if (_gameController.instance.isProdServer())
					{
						FB.LogAppEvent("fb_mobile_level_achieved", result);
					}
				}
			}
			catch
			{
			}
		}

		private static void onTutorialComplete(object na)
		{
			try
			{
				TheGame.ioc.getClass<ILog>().Log("Facebook", "Tutorial complete");
				if (_gameController.instance.isProdServer())
				{
					FB.LogAppEvent("fb_mobile_tutorial_completion");
				}
			}
			catch
			{
			}
		}

		private static void onIntroComplete(object na)
		{
			try
			{
				TheGame.ioc.getClass<ILog>().Log("Facebook", "Intro complete");
				if (_gameController.instance.isProdServer())
				{
					FB.LogAppEvent("intro_completion");
				}
			}
			catch
			{
			}
		}

		private static void onRegionComplete(object na)
		{
			try
			{
				TheGame.ioc.getClass<ILog>().Log("Facebook", "Region complete");
				if (_gameController.instance.isProdServer())
				{
					FB.LogAppEvent("region_completion");
				}
			}
			catch
			{
			}
		}

		private static void onCustomEvent(object eventName)
		{
			try
			{
				// The payload becomes the event name; a non-string payload gives null.
				string text = eventName as string;
				TheGame.ioc.getClass<ILog>().Log("Facebook", text);
				if (_gameController.instance.isProdServer())
				{
					FB.LogAppEvent(text);
				}
			}
			catch
			{
			}
		}
	}
}
