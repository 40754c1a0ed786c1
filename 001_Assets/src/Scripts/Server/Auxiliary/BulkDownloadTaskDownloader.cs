/*
 * Fetches a remote task list over HTTP on the home thread and parses it according to which server
 * configuration table lists the URL. A resource-revisions URL fills versionsResult and a
 * resource-checksums URL fills checksumsResult. Non-200 responses and unlisted URLs leave both
 * results untouched, so a value from an earlier call may remain.
 */
using System.Collections;
using System.Collections.Generic;

namespace Server.Auxiliary
{
	public class BulkDownloadTaskDownloader : IBulkDownloadTaskDownloader
	{
		public List<BulkDownloaderTask> versionsResult { get; private set; }
		
		public List<ResourceVerifierTask> checksumsResult { get; private set; }

		public BulkDownloadTaskDownloader(Core.ISettings settings, Platform.IPlatformStuff platform,
			IAsyncHttpClient httpClient, IHomeThreadHelper homeThread)
		{
			_settings = settings;
			_httpClient = httpClient;
			_homeThread = homeThread;
		}
		
		public ICoroutineInstruction downloadTaskAsync(string remoteTaskUrl)
		{
			return _homeThread.executeCoroutine(downloadTaskAsyncCoroutine(remoteTaskUrl));
		}
		
		private IEnumerator downloadTaskAsyncCoroutine(string remoteTaskUrl)
		{
			var request = AsyncHttpRequest.makeRequest(remoteTaskUrl);
			yield return _httpClient.sendAsync(request);
			
			if (request.resultStatusCode != 200)
			{
				yield break;
			}

			// The URL is matched against the dictionary values, so it must equal a configured
			// entry exactly.
			if (_settings.serverConfiguration.resourceRevisions.ContainsValue(remoteTaskUrl))
			{
				versionsResult = BulkDownloaderTaskParser.deserialize(request.resultBody);
				if (versionsResult == null)
				{
					yield break;
				}
			}
			else if (_settings.serverConfiguration.resourceChecksums.ContainsValue(remoteTaskUrl))
			{
				checksumsResult = ResourceVerifierTaskParser.deserialize(_settings, request.resultBody);
				if (checksumsResult == null)
				{
					yield break;
				}
			}
		}

		private readonly Core.ISettings _settings;
		private readonly IAsyncHttpClient _httpClient;
		private readonly IHomeThreadHelper _homeThread;
	}
}
