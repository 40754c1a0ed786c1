/*
 * Tests the chat window opened from the region's chat button: history, sending, muting a room,
 * reporting and the daily report limit. A single Start fixture is shared by the class, so messages
 * sent by one test stay in the rooms for later tests, and every test that opens a window closes it
 * again. The internal static helpers type, shown and click reach private fields through
 * Fields.field and are also used by the other chat tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data.GameObjects.Chat;
using Game.Chat;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Widgets;
using GameGUI.Windows.Chat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The chat opened from the region's chat button against the server stand-in: history, sending, mute and report.</summary>
	public class ChatTests : IClassFixture<ChatTests.Start>
	{
		/// <summary>
		/// The room the window opens on, because openChat sets it as the last channel.
		/// </summary>
		private const string GlobalRoom = "global_en";

		public class Start : IDisposable
		{
			public readonly ServerStart server = new ServerStart();
			public readonly bool inRegion;

			public Start()
			{
				inRegion = server.toFirstRegion();
				IChatModel chat = server.ioc.getClass<IChatModel>();
				server.runUntil(() => chat.isActive && chat.isAnyRooms());
				chat.remoteChatStorage = new RemoteChatStorage(); // the device's chat storage as on a new install
			}

			public void Dispose()
			{
				server.Dispose();
			}
		}

		private readonly Start _start;
		private readonly IChatModel _chat;

		public ChatTests(Start start)
		{
			_start = start;
			_chat = start.server.ioc.getClass<IChatModel>();
			// A failed start fails each test here, not the shared fixture's constructor.
			Assert.True(start.inRegion);
		}

		[Fact]
		public void a_message_typed_and_sent_comes_back_in_the_rooms_history_with_its_sender()
		{
			ChatWindow window = openChat();
			// The world's history holds this message from player 1002.
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Ahoy, sailors!" && m.user_id == 1002)));

			type(window, "Fair winds to all");
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Fair winds to all")));
			close(window);

			// the next history of the room holds it, with the player as its sender
			window = openChat();
			// 1001 is the player's own id, so the sent message comes back credited to them.
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Fair winds to all" && m.user_id == 1001)));
			close(window);
		}

		[Fact]
		public void an_empty_message_is_not_sent()
		{
			ChatWindow window = openChat();
			Assert.True(_start.server.runUntil(() => shown(window).Count > 0));
			int before = _chat.chat.rooms[GlobalRoom].message.Count;

			type(window, "");
			// A predicate that never holds runs the server for the full limit of 2, time for a
			// send to arrive before the count is compared.
			_start.server.runUntil(() => false, 2);

			Assert.Equal(before, _chat.chat.rooms[GlobalRoom].message.Count);
			close(window);
		}

		[Fact]
		public void the_mute_button_mutes_the_room_and_a_second_click_unmutes_it()
		{
			ChatWindow window = openChat();
			LockableButton mute = field<LockableButton>(window, "_muteChanelBtn");

			// A click mutes at once, in both the device storage and the room's info, with no
			// server wait.
			click(mute);
			Assert.True(_chat.remoteChatStorage.isRoomOnMute(GlobalRoom));
			Assert.True(_chat.getRoomInfoByKey(GlobalRoom).isIgnore);

			click(mute);
			Assert.False(_chat.remoteChatStorage.isRoomOnMute(GlobalRoom));
			close(window);
		}

		[Fact]
		public void regions_rooms_are_muted_together()
		{
			RemoteChatStorage storage = new RemoteChatStorage();
			// Muting one region room mutes any region room: region:de is muted through region:en,
			// while global_en is not.
			storage.updateMuteRooms("region:en");
			Assert.True(storage.isRoomOnMute("region:de"));
			Assert.False(storage.isRoomOnMute(GlobalRoom));
		}

		[Fact]
		public void a_reported_message_counts_on_the_server_and_cannot_be_reported_again()
		{
			ChatWindow window = openChat();
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Ahoy, sailors!")));
			Message other = shown(window).First(m => m.message == "Ahoy, sailors!");
			// Another player's message can be reported before any report is made.
			Assert.True(other.canReport);

			// The message's chunk and chunk_ident identify it in the room's history.
			window.onMessageReport(other.chunk, other.chunk_ident);
			close(window);

			window = openChat();
			// The reopened window's history carries the server's count of 1, and that count
			// removes the report option.
			Assert.True(_start.server.runUntil(() => shown(window).Any(m => m.message == "Ahoy, sailors!" && m.reports_cnt == 1)));
			Assert.False(shown(window).First(m => m.message == "Ahoy, sailors!").canReport);
			close(window);
		}

		[Fact]
		public void reports_stop_at_the_days_limit_and_start_again_the_next_day()
		{
			RemoteChatStorage storage = _chat.remoteChatStorage;
			long now = _start.server.ioc.getClass<Server.IServerTime>().nowTimestamp;
			storage.lastReportDate = now;
			// One below the day's limit still allows a report and the limit itself does not.
			// Moving the last report back 24 hours allows it again and resets reportCount to 0.
			storage.reportCount = ChatHelper.chatData.limit_order - 1;
			Assert.True(_chat.checkReportRights());

			storage.reportCount = ChatHelper.chatData.limit_order;
			Assert.False(_chat.checkReportRights());

			storage.lastReportDate = now - 24 * 3600;
			Assert.True(_chat.checkReportRights());
			Assert.Equal(0, storage.reportCount);
		}

		// The region's chat button; the player comes back to the global room where they chatted last
		private ChatWindow openChat()
		{
			_chat.remoteChatStorage.last_channel = GlobalRoom;
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			field<Button>(field<ChatButton>(region, "_chatBtn"), "_chatBtn").onClick.Invoke();
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			Assert.True(_start.server.runUntil(() => gui.currentWindow is ChatWindow));
			return (ChatWindow) gui.currentWindow;
		}

		private void close(ChatWindow window)
		{
			window.close(true);
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			Assert.True(_start.server.runUntil(() => !ReferenceEquals(gui.currentWindow, window)));
		}

		// The write button focuses the input, the on-screen keyboard takes the text and is done
		internal static void type(ChatWindow window, string text)
		{
			click(field<LockableButton>(window, "_writeMessageBtn"));
			CustomInputField input = field<CustomInputField>(window, "_messageInput");
			TouchScreenKeyboard keyboard = input.getkeyBoard();
			keyboard.text = text;
			// Setting a different value first makes the final assignment a change even when text
			// equals the field's content, such as the empty string.
			input.text = text + " ";
			input.text = text;
			// Done on the keyboard is what sends the text.
			keyboard.status = TouchScreenKeyboard.Status.Done;
		}

		internal static List<Message> shown(ChatWindow window)
		{
			// The messages held by the window's ChatView, read from its private _data list.
			return field<List<Message>>(field<ChatView>(window, "_chatView"), "_data");
		}

		internal static void click(LockableButton button)
		{
			// A LockableButton holds its Button in _button; invoking its onClick stands for a tap.
			field<Button>(button, "_button").onClick.Invoke();
		}
	}
}
