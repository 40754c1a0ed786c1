/*
 * Loads chat configuration once, at construction. The constructor reads a ChatSettingParam object
 * from simple disk storage under chat.json and keeps it in chatSettings.
 */
using System.Collections.Generic;
using Platform;
using Platform.Storage;
using Core;
using Server;

public class ChatSettings
{
	private const string FilePath = "chat.json";

	public class BanInfo
	{
		public int min;
		public int max;
	}

	public class ServiceInfo 
	{
		public List<string> l10n = null;
		public List<string> parameters = new List<string>();

	}
	public class ChatSettingParam
	{
		public BanInfo ban_time = new BanInfo();
		public int limit_private_room = 0;
		public int req_level = 0;
		public int limit_order = 0;

		public Dictionary<string, ChatSettings.ServiceInfo> service_messages;
	}
	public ChatSettingParam chatSettings;

	public ChatSettings(ILog log, ISimpleDiskStorage simpleStorage)
	{
		var cachedData = simpleStorage.readObject<ChatSettingParam>(FilePath);
		// A null read gives a default object: zero limits and level, a 0 to 0 ban range and a null
		// service_messages map.
		chatSettings = cachedData != null ? cachedData : new ChatSettingParam();
	}
}
