/*
 * Exposes the dictionary-based JSON parsing and serialization under the parser interface.
 */
namespace Platform
{
	public class JsonParser : JsonToDictionary, IJsonParser
	{
	}
}
