/*
 * Sends GET or POST requests through IAsyncHttpClient on the home thread and parses the JSON
 * responses into dictionaries. Each call stores its status and parsed body in resultCode and
 * result. With the coroutine overloads, the caller reads those after waiting; the callback
 * overloads pass the dictionary or an error code instead. These properties are shared by all calls
 * on one instance, so they reflect the most recently finished request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Server.Auxiliary
{
	public class JsonHttpClient : IJsonHttpClient
	{
		private const string LogTag = "JsonHttpClient";

		public JsonHttpClient(IHomeThreadHelper homeThread, IAsyncHttpClient httpClient, IJsonToDictionary serializer, ILog log)
		{
			_homeThread = homeThread;
			_httpClient = httpClient;
			_serializer = serializer;
			_log = log;
		}

		public int resultCode { get; private set; }
		public Dictionary<string, object> result { get; private set; }

		public bool hasGoodResult
		{
			get
			{
				// Needs both a 2xx status and a parsed body.
				return resultCode >= 200 && resultCode < 300 && result != null;
			}
		}

		public ICoroutineInstruction get(string url, IEnumerable<KeyValuePair<string, string>> fields = null)
		{
			return _homeThread.executeCoroutine(send(true, url, fields));
		}
		
		public ICoroutineInstruction post(string url, IEnumerable<KeyValuePair<string, string>> fields = null)
		{
			return _homeThread.executeCoroutine(send(false, url, fields));
		}
		
		public void get(string url, IEnumerable<KeyValuePair<string, string>> fields, Action<Dictionary<string, object>> onDone, Action<int> onError)
		{
			_homeThread.executeCoroutine(send(true, url, fields, onDone, onError));
		}
		
		public void post(string url, IEnumerable<KeyValuePair<string, string>> fields,
			Action<Dictionary<string, object>> onDone, Action<int> onError)
		{
			_homeThread.executeCoroutine(send(false, url, fields, onDone, onError));
		}

		private IEnumerator send(bool isGet, string url, IEnumerable<KeyValuePair<string, string>> fields, Action<Dictionary<string, object>> onDone = null, Action<int> onError = null)
		{
			var request = AsyncHttpRequest.makeRequest(url, fields == null ? null : new Fields(fields), isGet);

			_log.LogFormat(LogTag, "URL: {0}\nBody:\n {1}", request.url, request.body);
			yield return _httpClient.sendAsync(request);

			resultCode = request.resultStatusCode;
			_log.LogFormat(LogTag, "Result code: {0}\nBody: {1}", request.resultStatusCode, request.resultBody);
			// For a non-2xx status, the body is parsed when present, and an integer "code" field
			// in it replaces the HTTP status passed to onError.
			if (resultCode < 200 || resultCode > 299)
			{
				var code = resultCode;
				var body = request.resultBody;
				if (!string.IsNullOrEmpty(body))
				{
					// A parse failure, or a "code" value that is not a boxed int, is ignored and
					// the HTTP status is kept.
					try
					{
						result = _serializer.parse(request.resultBody);
						if(result.ContainsKey("code"))
							code = (int)result["code"];
					}
					// ReSharper disable once EmptyGeneralCatchClause
					catch
					{
					}
				}
					
				if (onError != null)
				{
					onError(code);
				}
				yield break;
			}

			// result is reassigned only when parsing succeeds, so after a failure it keeps its
			// previous value.
			try
			{
				result = _serializer.parse(request.resultBody);
			}
			catch (Exception)
			{
				// A 2xx response that fails to parse is reported with error code 0.
				if (onError != null)
				{
					onError(0);
				}
				yield break;
			}

			if (onDone != null)
			{
				onDone(result);
			}
		}

		private readonly IHomeThreadHelper _homeThread;
		private readonly IAsyncHttpClient _httpClient;
		private readonly IJsonToDictionary _serializer;
		private readonly ILog _log;
	}
}
