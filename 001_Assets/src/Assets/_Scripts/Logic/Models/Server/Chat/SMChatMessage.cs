/*
 * Chat commands, each passing its fixed CommandName to its base constructor. Most derive from
 * SMChat and hold room, message or target values as top-level public fields. The pin and unpin
 * commands derive from SMBase instead, and pinning puts its values in an args dictionary.
 */
namespace Data.Server.Chat
{
	public class SMSendMessage : SMChat
	{
		public const string CommandName = "send_message";

		public string room_id = null;
		public string message = null;

		public SMSendMessage(string room_id, string message) : base(CommandName)
		{
			this.room_id = room_id;
			this.message = message;
		}
	}

	public class SMGetHistory : SMChat
	{
		public const string CommandName = "get_history";

		public string room_id = null;
		public int chunk_id;

		public SMGetHistory(string room_id, int chunk_id) : base(CommandName)
		{
			this.room_id = room_id;
			this.chunk_id = chunk_id;
		}
	}

	public class SMCreatePrivateRoom : SMChat
	{
		public const string CommandName = "create_private_room";

		public string target_id = null;

		public SMCreatePrivateRoom(string target_id) : base(CommandName)
		{
			this.target_id = target_id;
		}
	}

	public class SMLeavePrivateRoom : SMChat
	{
		public const string CommandName = "leave_private_room";

		public string room_id = null;

		public SMLeavePrivateRoom(string room_id) : base(CommandName)
		{
			this.room_id = room_id;
		}
	}

	/// <summary>
	/// Identifies a message by room plus the chunk and chunk_ident pair; SMPinMessage uses the same
	/// pair without a room.
	/// </summary>
	public class SMReportMessage : SMChat
	{
		public const string CommandName = "report_chat_message";

		public string room_id;
		public int chunk;
		public int chunk_ident;

		public SMReportMessage(string room_id, int chunk, int chunk_ident) : base(CommandName)
		{
			this.room_id = room_id;
			this.chunk = chunk;
			this.chunk_ident = chunk_ident;
		}
	}

	public class SMBanUser : SMChat
	{
		public const string CommandName = "ban_user_on_chat";

		public string room_id;
		public int target_id;
		public long duration;

		public SMBanUser(string room_id, int target_id, long duration) : base(CommandName)
		{
			this.room_id = room_id;
			this.target_id = target_id;
			this.duration = duration;
		}
	}

	public class SMUnbanUser : SMChat
	{
		public const string CommandName = "unban_user_on_chat";

		public int target_id;

		public SMUnbanUser(int target_id) : base(CommandName)
		{
			this.target_id = target_id;
		}
	}

	/// <summary>
	/// Sends the same unban_user_on_chat command name as its base and adds only room_id.
	/// </summary>
	public class SMUnbanUserWithRoomID : SMUnbanUser
	{
		public string room_id;

		public SMUnbanUserWithRoomID(string room_id, int target_id) : base(target_id)
		{
			this.room_id = room_id;
		}
	}

	/// <summary>
	/// Derives from SMBase, not SMChat, and wraps its values in an args dictionary instead of
	/// top-level fields.
	/// </summary>
	public class SMPinMessage : SMBase
	{
		public const string CommandName = "clan_pin_message";

		public System.Collections.Generic.Dictionary<string, object> args;

		public SMPinMessage(int chunk, int chunk_ident) : base(CommandName)
		{
			args = new System.Collections.Generic.Dictionary<string, object>()
			{
				{ "chunk", chunk },
				{ "chunk_ident", chunk_ident }
			};
		}
	}

	public class SMUnpinMessage : SMBase
	{
		public const string CommandName = "clan_unpin_message";

		public SMUnpinMessage() : base(CommandName)
		{
		}
	}
}
