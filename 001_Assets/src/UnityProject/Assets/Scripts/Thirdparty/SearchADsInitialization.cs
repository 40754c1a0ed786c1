/*
 * Reads the iOS Search Ads attribution text from PhoneUtility, parses each quoted key = value line
 * into a dictionary, and sends the recognised keys as one apple_search_ads stat event in the
 * advertising analytics group. Nothing is sent when the text is empty or parsing fails. Keys
 * missing from KeyConverting are dropped, yet an event with no fields is still sent.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using Game.Stat;

public static class SearchADsInitialization
{
	/// <summary>
	/// Maps attribution keys to stat field names; the part after the slash is passed through
	/// unchanged as part of the name.
	/// </summary>
	private static readonly Dictionary<string, string> KeyConverting = new Dictionary<string, string>
	{
		{ "iad-adgroup-id", "adgroup_id/td16" },
		{ "iad-adgroup-name", "adgroup_name/td32" },
		{ "iad-attribution", "attribution/td8" },
		{ "iad-campaign-id", "campaign_id/s" },
		{ "iad-campaign-name", "campaign_name/td16" },
		{ "iad-click-date", "click_date/datetime" },
		{ "iad-conversion-date", "conversion_date/datetime" },
		{ "iad-conversion-type", "conversion_type/td8" },
		{ "iad-creativeset-id", "creativeset_id/s" },
		{ "iad-creativeset-name", "creativeset_name/td32" },
		{ "iad-keyword", "keyword/s" },
		{ "iad-keyword-matchtype", "keyword_matchtype/td8" },
		{ "iad-lineitem-id", "lineitem_id/s" },
		{ "iad-lineitem-name", "lineitem_name/td32" },
		{ "iad-org-name", "org_name/td16" },
		{ "iad-purchase-date", "purchase_date/datetime" }
	};

	public static void sendSearchStat()
	{
		Dictionary<string, object> searchDict = getSearchDict();
		if (searchDict == null || searchDict.Count == 0)
		{
			return;
		}
		IStat statService = TheGame.ioc.getClass<IStat>();
		List<EventField> fields = new List<EventField>();
		foreach (KeyValuePair<string, object> item in searchDict)
		{
			if (KeyConverting.ContainsKey(item.Key))
			{
				fields.Add(new EventField(KeyConverting[item.Key], item.Value));
			}
		}
		StatEvent stat = new StatEvent("apple_search_ads", fields);
		statService.sendEvent(stat, StatFieldsName.FieldGroups.AdvertisingAnalytics);
	}

	private static Dictionary<string, object> getSearchDict()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		string iOSAttribution = PhoneUtility.getiOSAttribution();
		if (string.IsNullOrEmpty(iOSAttribution))
		{
			return dictionary;
		}
		// Each match runs from a quote to the last semicolon on its line. For example,
		// "iad-keyword" = "boats"; gives key iad-keyword (the text between the first two quotes)
		// and value boats (from two characters after '=' to just before ';', with quotes removed),
		// so exactly one space after '=' is expected.
		Regex regex = new Regex("\".+;");
		try
		{
			MatchCollection matchCollection = regex.Matches(iOSAttribution);
			foreach (Match item in matchCollection)
			{
				string value = item.Value;
				string key = getKey(value);
				string value2 = getValue(value);
				dictionary.Add(key, value2);
			}
		}
		catch
		{
			// A duplicate key makes Add throw, which discards the whole result as null.
			dictionary = null;
		}
		return dictionary;
	}

	private static string getKey(string pair)
	{
		try
		{
			int num = pair.IndexOf("\"") + 1;
			int num2 = pair.Substring(num).IndexOf("\"");
			return pair.Substring(num, num2 - num + 1);
		}
		catch
		{
		}
		return string.Empty;
	}

	private static string getValue(string pair)
	{
		try
		{
			int num = pair.IndexOf('=') + 2;
			int num2 = pair.IndexOf(";") - 1;
			return pair.Substring(num, num2 - num + 1).Replace("\"", string.Empty);
		}
		catch
		{
		}
		return string.Empty;
	}
}
