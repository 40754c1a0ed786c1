// Stand-in for the Unity engine (UnityEngine.WWW): a real HTTP request; a yield instruction that waits while it runs.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly UnityWebRequest _request;

		public WWW(string url)
		{
			_request = UnityWebRequest.Get(url);
			_request.SendWebRequest();
		}

		public WWW(string url, WWWForm form)
			: this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData)
			: this(url, postData, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } })
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_request = new UnityWebRequest(url) { method = postData == null ? "GET" : "POST", downloadHandler = new DownloadHandlerBuffer() };
			if (postData != null)
			{
				_request.uploadHandler = new UploadHandlerRaw(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (postData != null && string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						_request.uploadHandler.contentType = header.Value;
					}
					else
					{
						_request.SetRequestHeader(header.Key, header.Value);
					}
				}
			}
			_request.SendWebRequest();
		}

		public string url { get { return _request.url; } }
		public bool isDone { get { return _request.isDone; } }
		public override bool keepWaiting { get { return !_request.isDone; } }
		public string error { get { return _request.isDone ? _request.error : null; } }
		public string text { get { return _request.isDone ? _request.downloadHandler.text : string.Empty; } }
		public byte[] bytes { get { return _request.isDone ? _request.downloadHandler.data ?? new byte[0] : new byte[0]; } }

		public void Dispose()
		{
			_request.Dispose();
		}
	}
}
