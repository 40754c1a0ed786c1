/*
 * Reads the app's streaming assets with plain file calls, joining each name to
 * Application.streamingAssetsPath. That path is captured once in the constructor. Any exception
 * during a read becomes null.
 */
using System.IO;
using UnityEngine;

namespace Platform.Storage
{
	public class StreamingAssetsStorageIOS : IStreamingAssetsStorage
	{
		private readonly string streamingAssetsPath;

		public StreamingAssetsStorageIOS()
		{
			streamingAssetsPath = Application.streamingAssetsPath;
		}

		public byte[] readFile(string fileName)
		{
			try
			{
				return File.ReadAllBytes(streamingAssetsPath.appendToPath(fileName));
			}
			catch
			{
				return null;
			}
		}

		public string readText(string fileName)
		{
			try
			{
				return File.ReadAllText(streamingAssetsPath.appendToPath(fileName));
			}
			catch
			{
				return null;
			}
		}

		public bool fileExists(string fileName)
		{
			return File.Exists(streamingAssetsPath.appendToPath(fileName));
		}


	}
}
