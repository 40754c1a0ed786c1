// Stand-in for the Unity web requests (UnityEngine.Networking download handlers): what a request received.
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; private set; }

		public virtual string text { get { return data == null ? string.Empty : Encoding.UTF8.GetString(data); } }

		internal void receive(byte[] bytes)
		{
			data = bytes;
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	// No bundle can be read here: the bytes arrive, the bundle is null.
	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		public AssetBundle assetBundle { get { return null; } }
	}
}
