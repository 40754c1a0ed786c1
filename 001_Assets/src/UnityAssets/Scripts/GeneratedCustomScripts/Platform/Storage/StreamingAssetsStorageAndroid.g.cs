using Core;
using UnityEngine;

namespace Platform.Storage
{
	public class StreamingAssetsStorageServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IStreamingAssetsStorage, StreamingAssetsStorageAndroid>();
		}
	}

    public class StreamingAssetsStorageAndroid : IStreamingAssetsStorage
    {
        readonly string streamingAssetsPath;

        public StreamingAssetsStorageAndroid()
        {
            BetterStreamingAssets.Initialize();
        }

        public byte[] readFile(string fileName)
        {
            return BetterStreamingAssets.ReadAllBytes(fileName);
        }

        public string readText(string fileName)
        {
            return BetterStreamingAssets.ReadAllText(fileName);
        }

        public bool fileExists(string fileName)
        {
            bool result = BetterStreamingAssets.FileExists(fileName);
            return result;
        }
    }
}
