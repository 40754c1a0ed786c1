using System.Collections.Generic;

/// <summary>
/// JSON в словари (Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, int, long, double, bool) и обратно
/// </summary>
public interface IJsonToDictionary
{
	Dictionary<string, object> parse(string json, bool autoInitMembers = true);

	string serialize(object data, bool pretty = false);
}
