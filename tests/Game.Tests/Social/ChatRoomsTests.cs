/*
 * Exercises private rooms, blocking a player, the clan room's pinned message and a moderator's ban
 * through the ChatWindow's own buttons and fields. One Start fixture is shared by every test of
 * the class. It starts a ServerStart with ModeratorBan, waits for the chat to be active with
 * rooms, swaps in a fresh RemoteChatStorage and empties SimpleWarningWindow's static stack.
 * Because that state is shared, each test closes the windows it opens, and openPrivateRoom lets
 * the server make the friend's room again after a test has left it. The type, shown and click
 * helpers come from ChatTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects.Chat;
using Game.Chat;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Chat;
using GameGUI.Widgets;
using GameGUI.Windows;
using GameGUI.Windows.Chat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;
using static Game.Tests.Social.ChatTests;

namespace Game.Tests.Social
{
	/// <summary>Private rooms, blocking in them, the clan room's pinned message and a moderator's ban, against the server stand-in.</summary>
	public class ChatRoomsTests : IClassFixture<ChatRoomsTests.Start>
	{
		/// <summary>
		/// The other player's id. Room lookups by user take an int, hence the int.Parse calls.
		/// </summary>
		private const string Friend = "1002";
		private const string ClanRoom = "clan_c1";
		private const string NoobRoom = "noob_en";

		// a newbies' room where a moderator has banned the player for a day, with the chat server's service message about it
		private const string ModeratorBan = @"{""chat"": {""rooms"": {""noob_en"": {""created_at"": 1764547200, ""type"": ""noob"", ""members"": [],
			""last_history_chunk"": 1, ""last_history_chunk_ident"": 0, ""bans"": {""1001"": {""expired_at"": 4102444800, ""reason"": ""spam""}},
			""message"": [{""chunk"": 1, ""chunk_ident"": 0, ""date"": 1764547500, ""user_id"": 0, ""message"": ""ban_user&1001%86400"",
			""type"": ""service"", ""status"": ""sent"", ""room_id"": ""noob_en"", ""reports_cnt"": 0}]}}}}";

		public class Start : IDisposable
		{
			public readonly ServerStart server = ServerStart.withWorldParts(ModeratorBan);
			public readonly bool inRegion;

			public Start()
			{
				// The result is kept rather than asserted here and the test constructor asserts
				// it, so a failed start fails each test instead of the shared fixture.
				inRegion = server.toFirstRegion();
				IChatModel chat = server.ioc.getClass<IChatModel>();
				server.runUntil(() => chat.isActive && chat.isAnyRooms());
				chat.remoteChatStorage = new RemoteChatStorage();
				// a new start has no warnings open: the static stack of the last start's warnings (never closed) goes
				var stack = (System.Collections.Generic.Stack<SimpleWarningWindow>) typeof(SimpleWarningWindow)
					.GetField("_messageStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				stack.Clear();
			}

			public void Dispose()
			{
				server.Dispose();
			}
		}

		private readonly Start _start;
		private readonly IChatModel _chat;
		private readonly IGUIManager _gui;

		public ChatRoomsTests(Start start)
		{
			_start = start;
			_chat = start.server.ioc.getClass<IChatModel>();
			_gui = start.server.ioc.getClass<IGUIManager>();
			Assert.True(start.inRegion);
		}

		[Fact]
		public void a_private_room_opened_with_a_player_takes_messages_and_is_found_again()
		{
			ChatWindow window = openPrivateRoom();
			// getRoomInfoByUserID finds the private room by the other player's id.
			RoomInfo room = _chat.getRoomInfoByUserID(int.Parse(Friend));
			Assert.Equal(RoomType.@private, room.type);
			Assert.Equal(room.id, field<string>(window, "_currentChannel"));

			type(window, "Meet me at the cove");
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Meet me at the cove")));
			close(window);

			// the second time the same room opens, its history holds the message
			window = openPrivateRoom();
			Assert.Equal(room.id, _chat.getRoomInfoByUserID(int.Parse(Friend)).id);
			// room_id ties the message to this room's history, not just to any message in the
			// view.
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Meet me at the cove" && m.room_id == room.id)));
			close(window);
		}

		[Fact]
		public void blocking_the_other_player_of_a_private_room_and_unblocking_them()
		{
			ChatWindow window = openPrivateRoom();
			string roomId = field<string>(window, "_currentChannel");

			// The first click on the mute player button opens a warning before the block.
			click(field<LockableButton>(window, "_mutePlayerBtn"));
			confirm(); // block for the shorter time
			Assert.True(_start.server.runUntil(() => _chat.getRoomInfoByKey(roomId).isFriendLock));
			// Seconds left of the friend's ban in this room, from its expired_at.
			long blockedFor = _chat.chat.rooms[roomId].bans[Friend].expired_at - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// This allows up to a minute between the server setting the ban and this read. With a
			// ban_time.min of 3600, anything from 3540 to 3600 passes.
			Assert.InRange(blockedFor, ChatHelper.chatData.ban_time.min - 60, ChatHelper.chatData.ban_time.min);

			// The second click unblocks with no warning to confirm.
			click(field<LockableButton>(window, "_mutePlayerBtn"));
			Assert.True(_start.server.runUntil(() => !_chat.getRoomInfoByKey(roomId).isFriendLock));
			close(window);
		}

		[Fact]
		public void leaving_a_private_room_takes_it_and_its_tab_away()
		{
			ChatWindow window = openPrivateRoom();
			string roomId = field<string>(window, "_currentChannel");

			click(field<LockableButton>(window, "_leaveBtn"));
			confirm();
			// The room is gone from the model once no room is found for the friend.
			Assert.True(_start.server.runUntil(() => _chat.getRoomInfoByUserID(int.Parse(Friend)) == null));
			Assert.DoesNotContain(field<List<ChatToggle>>(window, "_roomsMenu"), toggle => toggle.id == roomId);
			// The window moves to another channel instead of staying on the room it left.
			Assert.NotEqual(roomId, field<string>(window, "_currentChannel"));
			close(window);
		}

		[Fact]
		public void a_message_of_the_clan_room_is_pinned_over_it_and_unpinned()
		{
			ChatWindow window = openChat();
			toRoom(window, ClanRoom);
			type(window, "Muster at dawn");
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Muster at dawn")));
			Message message = shown(window).First(m => m.message == "Muster at dawn");

			// the pin of the message's context menu (shown to the clan's leader) calls the chat view's onPinned
			field<ChatView>(window, "_chatView").onPinned(message.chunk, message.chunk_ident);
			PinnedMessage pinned = field<PinnedMessage>(window, "_pinnedMessage");
			// Waits until the pinned bar is showing and holds the message's text.
			Assert.True(_start.server.runUntil(() => pinned.gameObject.activeSelf && field<Text>(pinned, "_pinnedText").text == "Muster at dawn"));
			Assert.Equal("Muster at dawn", _chat.getPinnedMsg(ClanRoom));

			field<Button>(pinned, "_unpinnedBtn").onClick.Invoke();
			// Unpinning clears the model's pin, which is null for a room with none.
			Assert.True(_start.server.runUntil(() => _chat.getPinnedMsg(ClanRoom) == null));
			// No wait is needed, because the bar is already hidden once the model's pin is gone.
			Assert.False(pinned.gameObject.activeSelf);
			close(window);
		}

		[Fact]
		public void a_room_where_a_moderator_banned_the_player_shows_the_ban_and_takes_no_messages()
		{
			ChatWindow window = openChat();
			toRoom(window, NoobRoom);
			// The ban's service message from the world arrives with the room's history.
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.messageType == MessageType.service)));
			Message ban = shown(window).First(m => m.messageType == MessageType.service);
			Assert.Equal("1001", ban.serviceMessage.banUserId);
			Assert.Equal("chat/service/ban_you", ban.serviceMessage.locReason);

			// The world's bans entry for 1001 locks writing in this room, and its reason reaches
			// the room's banInfo.
			Assert.True(field<LockableButton>(window, "_writeMessageBtn").isLocked);
			Assert.Equal("spam", _chat.getRoomInfoByKey(NoobRoom).banInfo.reason);
			close(window);
		}

		// The profile's private chat button: the chat opens in the room with that player (made by the server when new)
		private ChatWindow openPrivateRoom()
		{
			global::Core.IoCHelper.instantiate<ChatPresenter>().showPrivateRoom(Friend);
			// Both the window and the room must exist, because a new room has to be created by the
			// server first.
			Assert.True(_start.server.runUntil(() => _gui.currentWindow is ChatWindow && _chat.getRoomInfoByUserID(int.Parse(Friend)) != null));
			ChatWindow window = (ChatWindow) _gui.currentWindow;
			// The window switches to the room once it knows it, which can happen after the window
			// has opened.
			Assert.True(_start.server.runUntil(() => field<string>(window, "_currentChannel") == _chat.getRoomInfoByUserID(int.Parse(Friend)).id));
			Engine.frame(); // the window's Start
			return window;
		}

		private ChatWindow openChat()
		{
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			field<Button>(field<ChatButton>(region, "_chatBtn"), "_chatBtn").onClick.Invoke();
			Assert.True(_start.server.runUntil(() => _gui.currentWindow is ChatWindow));
			Engine.frame(); // the window's Start
			return (ChatWindow) _gui.currentWindow;
		}

		// OK of the warning the window asks first
		private void confirm()
		{
			// The warning stays the current window until it is answered.
			Assert.True(_start.server.runUntil(() => _gui.currentWindow is SimpleWarningWindow));
			SimpleWarningWindow warning = (SimpleWarningWindow) _gui.currentWindow;
			// OK is pressed only once the warning's safeTimer reports safe, waiting at most 5.
			Assert.True(_start.server.runUntil(() => warning.safeTimer.isSafe, 5));
			warning.okButton.onClick.Invoke();
		}

		// A click on the room's tab
		private void toRoom(ChatWindow window, string roomId)
		{
			// Setting isOn stands for the tab click. The channel changes within the same call, so
			// the assertion that follows needs no wait.
			field<List<ChatToggle>>(window, "_roomsMenu").First(toggle => toggle.id == roomId).isOn = true;
			Assert.Equal(roomId, field<string>(window, "_currentChannel"));
		}

		private void close(ChatWindow window)
		{
			window.close(true);
			// The wait lasts until the GUI manager's current window is another one, so the next
			// test finds the region again.
			Assert.True(_start.server.runUntil(() => !ReferenceEquals(_gui.currentWindow, window)));
		}
	}
}
