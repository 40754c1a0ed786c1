/*
 * Runs an HTTP request as a coroutine on the home-thread helper using UnityWebRequest, polling
 * each frame until the request completes or 15 seconds pass. The status and body are written back
 * onto the request object and then passed to its callback. Callers can either wait on the returned
 * instruction and read the request afterwards, or rely on the callback.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using UnityEngine.Networking;
using Object = System.Object;

namespace Server.Auxiliary
{
	public class AsyncHttpClient : IAsyncHttpClient
	{
		private const int Timeout = 15; // seconds

		private static System.Net.Security.RemoteCertificateValidationCallback dcb;
		
		public AsyncHttpClient(IHomeThreadHelper homeThreadHelper)
		{
			_homeThreadHelper = homeThreadHelper;

			// Each construction adds another handler. It accepts a certificate only when there are
			// no SSL policy errors.
			ServicePointManager.ServerCertificateValidationCallback +=
				(o, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;
		}

		public ICoroutineInstruction sendAsync(AsyncHttpRequest request)
		{
			return _homeThreadHelper.executeCoroutine(httpRequest(request));
		}

		private IEnumerator httpRequest(AsyncHttpRequest request)
		{
			int statusCode = 0;
			string body = string.Empty;
			using (var httpWebRequest = new UnityWebRequest(request.url))
			{
				httpWebRequest.method = request.method.ToString();
	            
				if (request.method == AsyncHttpRequest.Method.POST)
				{
					var encoding = new UTF8Encoding();
					byte[] bytes = encoding.GetBytes(request.body);
					httpWebRequest.uploadHandler = new UploadHandlerRaw(bytes);
					// POST bodies are sent as UTF-8 form-encoded data; other methods send no body.
					httpWebRequest.uploadHandler.contentType = "application/x-www-form-urlencoded";
				}

				httpWebRequest.SetRequestHeader("Cache-Control", "max-age=0, no-cache, no-store");
				httpWebRequest.SetRequestHeader("Pragma", "no-cache");
				httpWebRequest.downloadHandler = new DownloadHandlerBuffer();
				httpWebRequest.Send();

				var timeout = System.DateTime.Now.AddSeconds(Timeout);
				while (!httpWebRequest.isDone && System.DateTime.Now < timeout)
				{
					yield return null;
				}

				statusCode = (int) httpWebRequest.responseCode;
				// When the deadline has passed, the body is replaced with a fixed timeout text,
				// while the status code is whatever responseCode holds at that point.
				body = System.DateTime.Now < timeout ? httpWebRequest.downloadHandler.text : "The request has timed out";

				request.resultBody = body;
				request.resultStatusCode = statusCode;
			}
            
            // The callback runs after the request is disposed and receives the values saved above.
            if (request.callback != null)
            {
                request.callback(request, statusCode, body);
            }
        }

		private readonly IHomeThreadHelper _homeThreadHelper;
	}
}
