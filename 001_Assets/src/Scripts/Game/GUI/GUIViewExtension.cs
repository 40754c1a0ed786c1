/*
 * Helpers for IGUIView: run an action now or on its first readiness, and test whether a view still
 * resolves to a live GUIView.
 */
using System;

namespace GameGUI
{
	public static class GUIViewExtension
	{
		public static void ifOrOnReadyOnce(this IGUIView guiView, Action onReady)
		{
			if (guiView.isReady)
			{
				onReady();
			}
			else
			{
				guiView.onReadyOnce += delegate
				{
					onReady();
				};
			}
		}

		/// <summary>
		/// Null, a missing GUIView, or any exception from the lookup all yield false.
		/// </summary>
		public static bool isLoaded(this IGUIView guiView)
		{
			if (guiView == null)
			{
				return false;
			}
			try
			{
				return guiView.GetComponent<GUIView>().gameObject != null;
			}
			catch
			{
				return false;
			}
		}
	}
}
