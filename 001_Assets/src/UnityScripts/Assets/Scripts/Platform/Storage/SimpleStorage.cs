/*
 * Loads JSON files through an IStorage and turns them into dictionaries or typed objects.
 * readObject builds on readJson. readJson logs and returns null both for missing or empty text and
 * when parsing yields null, so a caller needs only one null check.
 */
using System.Collections.Generic;
using Common;

namespace Platform.Storage
{
	public class SimpleStorage : ISimpleStorage
	{
		private const string LogTag = "SimpleStorage";
		private ILog _log;
		private IStorage _storage;
		private IJsonToDictionary _jsonToDictionary;

		public SimpleStorage(ILog log, IStorage storage, IJsonToDictionary jsonToDictionary)
		{
			_log = log;
			_storage = storage;
			_jsonToDictionary = jsonToDictionary;
		}

		public Dictionary<string, object> readJson(string fileName)
		{
			string jsonStr = _storage.readText(fileName);
			if (string.IsNullOrEmpty(jsonStr))
			{
				_log.LogErrorFormat(LogTag, "Can't read file '{0}'!", fileName);
				return null;
			}

			var dict = _jsonToDictionary.parse(jsonStr);
			if (dict == null)
			{
				_log.LogErrorFormat(LogTag, "Can't parse file '{0}'!", fileName);
				return null;
			}

			return dict;
		}

		public T readObject<T>(string fileName) where T: class, new()
		{
			Dictionary<string, object> json = readJson(fileName);
			if (null == json)
			{
				return null;
			}

			// Conversion into T is left to the asObject extension on the parsed dictionary.
			return json.asObject<T>();
		}
	}
}
