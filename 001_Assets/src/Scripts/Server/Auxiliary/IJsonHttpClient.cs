/*
 * Contract for JSON HTTP calls: get is awaited as a coroutine instruction and exposes a parsed
 * object through result, while post reports through callbacks.
 */
using System;
using System.Collections.Generic;

namespace Server.Auxiliary
{
	/// <summary>
	/// HTTP-запросы, ответ которых - объект JSON.
	/// </summary>
	public interface IJsonHttpClient
	{
		Dictionary<string, object> result { get; }

		ICoroutineInstruction get(string url, IEnumerable<KeyValuePair<string, string>> fields = null);

		void post(string url, IEnumerable<KeyValuePair<string, string>> fields,
			Action<Dictionary<string, object>> onDone, Action<int> onError);
	}
}
