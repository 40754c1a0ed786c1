/*
 * Receives AppsFlyer conversion callbacks as a MonoBehaviour, extracts the campaign name from the
 * conversion data text and passes it to IAppsFlyerPirates.setPartner; conversion errors are only
 * logged.
 */
using System.Text.RegularExpressions;
using Core;
using Thirdparty;
using UnityEngine;

namespace Initializers
{
	public class AppsFlyerTracker : MonoBehaviour
	{
		private const string LogTag = "AppsFlyer";

		private LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private LazyInjection<IAppsFlyerPirates> _appsflyer = new LazyInjection<IAppsFlyerPirates>();

		public void didReceiveConversionData(string conversionData)
		{
			_log.instance.LogFormat("AppsFlyer", "got conversion data: {0}", conversionData);
			string partner = string.Empty;
			// The lazy group stops at the next quote, so {"campaign":"spring","af_status":"x"}
			// gives spring. With no match, partner stays empty and setPartner still receives "".
			Match match = Regex.Match(conversionData, "\"campaign\":\"(.*?)\"");
			if (match.Groups.Count > 1 && match.Groups[1].Success)
			{
				partner = match.Groups[1].Value;
			}
			_log.instance.LogFormat("AppsFlyer", "Current partner: {0}", partner);
			_appsflyer.instance.setPartner(partner);
		}

		public void didReceiveConversionDataWithError(string error)
		{
			_log.instance.LogErrorFormat("AppsFlyer", "got conversion data error: {0}", error);
		}
	}
}
