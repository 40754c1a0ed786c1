/*
 * Wraps the AppsFlyer SDK. init starts tracking with the dev key from service settings, requests
 * conversion data and subscribes four dispatcher events that are forwarded as AppsFlyer events.
 * The class is also a partner source: AppsFlyerTracker extracts a campaign from conversion data
 * and calls setPartner, which stores it and raises onPartnerReceived. sendEvent logs every event
 * but passes it to AppsFlyer only on a production server, and it swallows exceptions.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.Settings;

namespace Thirdparty
{
	public class AppsFlyerPirates : IAppsFlyerPirates, IPartnerSource
	{
		private const string LogTag = "AppsFlyerPirates";

		/// <summary>
		/// Holds the last value given to setPartner; getPartner returns null until setPartner has
		/// been called.
		/// </summary>
		private string _partner;

		private LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private LazyInjection<ISettings> _settings = new LazyInjection<ISettings>();
		private LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
		private LazyInjection<Game.IGameController> _gameController = new LazyInjection<Game.IGameController>();

		public event Action<IPartnerSource, string> onPartnerReceived;

		public string partnerName
		{
			get
			{
				return "AppsFlyer";
			}
		}

		public bool priority
		{
			get
			{
				return true;
			}
		}

		public void init()
		{
			ServiceSettings serviceSettings = _settings.instance.serviceSettings;
			// Debug mode follows the configuration name: "Dev_EU" lowercases to "dev_eu", which
			// contains "dev", so debug is on; "Prod" gives false.
			bool flag = _settings.instance.serverConfigurationName.ToLower().Contains("dev");
			_log.instance.Log("AppsFlyerPirates", "Init AppsFlyer");
			// The second argument names the GameObject that the SDK sends its callbacks to.
			AppsFlyer.init(serviceSettings.appsflyerDevKey, "AppsFlyerTrackerCallbacks");
			_log.instance.LogFormat("AppsFlyerPirates", "AppsFlyer debug set to {0}", flag);
			AppsFlyer.setIsDebug(flag);
			AppsFlyer.getConversionData();
			AppsFlyer.trackAppLaunch();
			_log.instance.Log("AppsFlyerPirates", "AppsFlyer track launch");
			_eventDispatcher.instance.addEventListener("tutorial_complete", onTutorialComplete);
			_eventDispatcher.instance.addEventListener("intro_complete", onIntroComplete);
			_eventDispatcher.instance.addEventListener("region_complete", onRegionComplete);
			_eventDispatcher.instance.addEventListener("custom_thirdparty_events", onCustomEvent);
		}

		public string getPartner()
		{
			return _partner;
		}

		public void setPartner(string partner)
		{
			_partner = partner;
			if (this.onPartnerReceived != null)
			{
				this.onPartnerReceived(this, partner);
			}
		}

		public static string getAppsflyerId()
		{
			return AppsFlyer.getAppsFlyerId();
		}

		/// <summary>
		/// Sends af_purchase straight to AppsFlyer with the quantity fixed at "1". It skips the
		/// production-server check and exception handling that sendEvent adds.
		/// </summary>
		public static void purchase(string purchaseId, string currencyCode, float amount)
		{
			Dictionary<string, string> eventValue = new Dictionary<string, string>
			{
				{ "af_currency", currencyCode },
				{ "af_revenue", amount.ToString() },
				{ "af_content_id", purchaseId },
				{ "af_quantity", "1" }
			};
			AppsFlyer.trackRichEvent("af_purchase", eventValue);
		}

		/// <summary>
		/// Accepts any object whose string form parses as an int: 7 or "7" sends af_level "7",
		/// while null or non-numeric input sends nothing.
		/// </summary>
		private void onLevelUp(object levelObj)
		{
			int result = 0;
			if (levelObj != null && int.TryParse(levelObj.ToString(), out result))
			{
				_log.instance.LogFormat("AppsFlyerPirates", "Level up: {0}", result);
				sendEvent("af_level_achieved", new Dictionary<string, string>
				{
					{ "af_level", result.ToString() }
				});
			}
		}

		private void onTutorialComplete(object na)
		{
			sendEvent("af_tutorial_completion", new Dictionary<string, string>
			{
				{ "af_success", "true" }
			});
		}

		private void onIntroComplete(object na)
		{
			sendEvent("intro_completion", new Dictionary<string, string>());
		}

		private void onRegionComplete(object na)
		{
			sendEvent("region_completion", new Dictionary<string, string>());
		}

		private void onCustomEvent(object eventName)
		{
			// A non-string payload yields a null event name.
			string eventName2 = eventName as string;
			sendEvent(eventName2, new Dictionary<string, string>());
		}

		private void sendEvent(string eventName, Dictionary<string, string> value)
		{
			try
			{
				_log.instance.Log("AppsFlyerPirates", eventName);
				if (_gameController.instance.isProdServer())
				{
					AppsFlyer.trackRichEvent(eventName, value);
				}
			}
			catch
			{
			}
		}
	}
}
