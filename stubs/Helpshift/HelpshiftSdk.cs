// Stand-in for the Helpshift SDK: a plain stand-in, no support service; nothing is shown and no message count arrives.
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static readonly HelpshiftSdk _instance = new HelpshiftSdk();

		public static HelpshiftSdk getInstance()
		{
			return _instance;
		}

		public void install()
		{
		}

		public void requestUnreadMessagesCount(bool isAsync)
		{
		}

		public void registerDeviceToken(string deviceToken)
		{
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
		}

		public void showConversation(Dictionary<string, object> configMap)
		{
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
		}

		public void showSingleFAQ(string questionPublishId, Dictionary<string, object> configMap = null)
		{
		}

		public void onApplicationQuit()
		{
		}
	}
}
