using System.Collections.Generic;

namespace Common
{
	// Помощники словарей
	public static class DictionaryUtils
	{
		// добавить значение, если ключа ещё нет
		public static void AddNotContains<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add(key, value);
			}
		}
	}
}
