// Stand-in for the Unity web requests (UnityEngine.Networking.UnityWebRequest): real HTTP through HttpClient, run off the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
		private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		private UnityWebRequestAsyncOperation _operation;
		private volatile bool _done;

		public string url { get; set; }
		public string method { get; set; } = "GET";
		// Seconds; 0: no limit.
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }

		public bool isDone { get { return _done; } }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		/// <summary>
		/// Jumps from 0 to 1 on completion; Unity reports partial progress while the download runs.
		/// </summary>
		public float downloadProgress { get { return _done ? 1f : 0f; } }

		public UnityWebRequest()
		{
		}

		public UnityWebRequest(string url)
		{
			this.url = url;
		}

		public static UnityWebRequest Get(string url)
		{
			return new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Post(string url, WWWForm form)
		{
			var request = new UnityWebRequest(url) { method = "POST", downloadHandler = new DownloadHandlerBuffer() };
			string contentType;
			form.headers.TryGetValue("Content-Type", out contentType);
			request.uploadHandler = new UploadHandlerRaw(form.data) { contentType = contentType };
			return request;
		}

		/// <summary>
		/// version and crc are ignored: there is no caching and no checksum check, unlike Unity.
		/// </summary>
		public static UnityWebRequest GetAssetBundle(string url, uint version, uint crc)
		{
			return new UnityWebRequest(url) { downloadHandler = new DownloadHandlerAssetBundle() };
		}

		public void SetRequestHeader(string name, string value)
		{
			_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		// Starts the request once; the operation is done when the answer (or the failure) is in.
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (_operation == null)
			{
				_operation = new UnityWebRequestAsyncOperation(this);
				Task.Run(run);
			}
			return _operation;
		}

		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		public void Dispose()
		{
			// Cancelling marks the request as aborted in run's error message; a timeout cancels
			// only the linked source, so it reports "Request timeout".
			_cancel.Cancel();
		}

		private async Task run()
		{
			try
			{
				using (var message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), url))
				{
					if (uploadHandler != null && uploadHandler.data != null)
					{
						message.Content = new ByteArrayContent(uploadHandler.data);
						if (!string.IsNullOrEmpty(uploadHandler.contentType))
						{
							message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
						}
					}
					foreach (KeyValuePair<string, string> header in _headers)
					{
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
						{
							message.Content.Headers.Remove(header.Key);
							message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
					using (var limit = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token))
					{
						if (timeout > 0)
						{
							limit.CancelAfter(TimeSpan.FromSeconds(timeout));
						}
						using (HttpResponseMessage response = await Client.SendAsync(message, limit.Token).ConfigureAwait(false))
						{
							byte[] body = await response.Content.ReadAsByteArrayAsync(limit.Token).ConfigureAwait(false);
							responseCode = (long)response.StatusCode;
							downloadHandler?.receive(body);
							// As in Unity, an HTTP error status still fills downloadHandler with
							// the body. Only network failures leave it unfilled.
							if (responseCode >= 400)
							{
								isHttpError = true;
								error = string.Format("HTTP/{0} {1} {2}", response.Version, responseCode, response.ReasonPhrase);
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				isNetworkError = true;
				error = _cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (Exception e)
			{
				isNetworkError = true;
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				_done = true;
			}
		}
	}
}
