/*
 * Converts JSON text to nested dictionaries, lists and plain values using System.Text.Json, and
 * serializes objects back with public fields included and optional indentation. Parsing walks the
 * element tree recursively through toObject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Platform
{
	public class JsonToDictionary : IJsonToDictionary
	{
		public Dictionary<string, object> parse(string json, bool autoInitMembers = true)
		{
			// Null or empty text returns null instead of throwing.
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			using (JsonDocument document = JsonDocument.Parse(json))
			{
				// A root that is not a JSON object, such as an array or a number, yields null
				// through the as cast.
				return toObject(document.RootElement) as Dictionary<string, object>;
			}
		}

		public string serialize(object data, bool pretty = false)
		{
			return JsonSerializer.Serialize(data, new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty });
		}

		private static object toObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> result = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						// If a key repeats within one object, the later value overwrites the
						// earlier one.
						result[property.Name] = toObject(property.Value);
					}
					return result;
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(toObject).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					// Numbers get the narrowest type that fits: 5 becomes int, 3000000000 becomes
					// long, and 1.5 becomes double.
					int small;
					long integer;
					if (element.TryGetInt32(out small))
					{
						return small;
					}
					return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				// JSON null, and any other kind, maps to null.
				default:
					return null;
			}
		}
	}
}
