// Stand-in for the Unity web requests (UnityWebRequestAsyncOperation): done when its request is.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public override bool isDone { get { return webRequest.isDone; } }

		/// <summary>
		/// Only 0 or 1 here; Unity also reports partial progress.
		/// </summary>
		public override float progress { get { return webRequest.isDone ? 1f : 0f; } }
	}
}
