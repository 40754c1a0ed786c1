using System.Collections.Generic;
using CinemaDirector;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.ScreenManagement;
using GameGUI.Windows.Profile;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>A quest node's client triggers (files/quests/trigger_*.json) hold the node until their moment comes and then let it go on.</summary>
	public class QuestTriggersTests
	{
		[Fact]
		public void a_node_waits_for_a_blocked_scenes_opening_tried_and_then_for_the_region_screen_closed()
		{
			using ServerStart start = ServerStart.withActiveQuest("trigger_screens", "screens");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			IScreenManager screens = start.ioc.getClass<IScreenManager>();
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			Assert.True(start.toFirstRegion());
			// Within 2 s the trigger must still hold, because no blocked opening has been tried
			// yet.
			Assert.False(start.runUntil(() => player.state.flags.ContainsKey("trigger_screens_open_tried"), 2));

			// the blocked region is not opened: the try lets the node on, the region screen stays
			screens.setScreen("sc_region_3");
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_screens_open_tried")));
			Assert.Equal("sc_region_1", gui.currentScreen.name);
			Assert.False(start.runUntil(() => player.state.flags.ContainsKey("trigger_screens_region_closed"), 2));

			// another screen opens over the region: the region's screen closes
			gui.openScreen("sc_cutscene");
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_screens_region_closed")));
		}

		[Fact]
		public void a_node_waits_for_the_sequences_shot_played_and_then_for_the_sequences_end()
		{
			using ServerStart start = ServerStart.withActiveQuest("trigger_shots", "shots");
			// the start shot's prefab as the game ships it (no prefabs here): its attacker's place; the hero model's weapon bones
			GameObject shot = Resources.Load<GameObject>("BattleScenes/Shots/common/start");
			// A 3 s shot leaves time between shot_played and the sequence's end, so the two flags
			// can be seen apart.
			shot.GetComponent<BattleCutscene>().Duration = 3f;
			GameObject track = new GameObject("AnimationTrack");
			track.transform.SetParent(shot.transform);
			new GameObject("attacker").transform.SetParent(track.transform);
			GameObject navigator = Resources.Load<GameObject>("Heroes/navigator/navigator");
			foreach (string bone in new[] { "r_weapon", "l_weapon" })
				new GameObject(bone).transform.SetParent(navigator.transform, false);
			// The handler is set before sc_cutscene loads. It makes the navigator the attacker,
			// whose model got the weapon bones above.
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (scene.name == "sc_cutscene")
					Object.FindObjectOfType<Game.Sequences.SequencePlayer>().attackers = new[] { "navigator" };
			};
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			Assert.False(player.state.flags.ContainsKey("trigger_shots_shot_played"));

			// the cutscene scene's player plays the start sequence (as open_scene and play_sequence do)
			start.ioc.getClass<IScreenManager>().setScreen("sc_cutscene", string.Empty);
			Assert.True(start.runUntil(() => Object.FindObjectOfType<Game.Sequences.SequencePlayer>() != null));
			Game.Sequences.SequencePlayer sequencePlayer = Object.FindObjectOfType<Game.Sequences.SequencePlayer>();
			// start resolves to the common/start shot patched above.
			sequencePlayer.sequenceToPlay = new[] { "start" };
			sequencePlayer.playNewSequence();
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_shots_shot_played")));
			Assert.False(player.state.flags.ContainsKey("trigger_shots_sequence_ended"));
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_shots_sequence_ended")));
		}

		[Fact]
		public void a_node_goes_on_in_the_session_it_waits_for_sends_its_stat_and_waits_for_the_servers_answer_to_the_name_change()
		{
			using ServerStart start = ServerStart.withActiveQuest("trigger_server", "first_session", "later_session");
			List<string> log = new List<string>();
			// The stat is read from the log. The listener goes in before the region opens, so the
			// first session's line is caught.
			Application.logMessageReceived += (message, stack, type) => { lock (log) log.Add(message); };
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			// This is session 1: first_session's trigger holds and later_session's does not.
			Assert.Equal(1, start.ioc.getClass<IGameController>().sessionNumber);

			// session 1 reached: the stat goes out with the quest's node and action id, the flag is set
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_server_first_session")));
			string stat;
			// Exactly one stat line is expected for the action.
			lock (log) stat = Assert.Single(log, line => line.Contains("pirates: global_quest_changes ") && line.Contains("trigger_server_stat"));
			Assert.Contains(" quest_status/td16=action_event", stat);
			Assert.Contains(" quest_id/pd32=trigger_server", stat);
			Assert.Contains(" node_id/td32=first_session", stat);
			Assert.Contains(" quest_action_id/td32=trigger_server_stat", stat);
			// the later session's node holds
			Assert.False(start.runUntil(() => player.state.flags.ContainsKey("trigger_server_name_changed") || player.state.flags.ContainsKey("trigger_server_later_session"), 2));

			// the player changes the nickname: the server's user_change_name answer lets the node on
			start.ioc.getClass<IProfileModel>().setNickname("Long John", () => { }, e => { });
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("trigger_server_name_changed")));
			// The name change ends its own trigger only: the later session's node still holds.
			Assert.False(player.state.flags.ContainsKey("trigger_server_later_session"));
		}
	}
}
