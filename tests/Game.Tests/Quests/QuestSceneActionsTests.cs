using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game.Tests.Utilities;
using UnityEngine;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>A quest node's client actions on the region's scene, its sound, the third-party events, the bundle part and the quest's mode.</summary>
	public class QuestSceneActionsTests
	{
		/// <summary>
		/// Both tests activate all six nodes, so each starts the quest in the same state.
		/// </summary>
		private static readonly string[] Nodes = { "audio", "scene", "events", "bundle", "modes", "template" };

		[Fact]
		public void the_nodes_load_and_unload_sound_groups_play_music_send_thirdparty_events_set_the_bundle_part_and_switch_the_mode()
		{
			using ServerStart start = ServerStart.withActiveQuest("scene_actions", Nodes);
			List<string> sent = new List<string>();
			IEventDispatcher dispatcher = start.ioc.getClass<IEventDispatcher>();
			dispatcher.addEventListener("region_complete", _ => sent.Add("region_complete"));
			dispatcher.addEventListener("tutorial_complete", _ => sent.Add("tutorial_complete"));
			// A custom event's name arrives as the payload. The prefix lets both kinds be checked
			// in one ordered list.
			dispatcher.addEventListener("custom_thirdparty_events", name => sent.Add("custom:" + name));
			// Kept through the region's scene load, so its later absence shows that the audio node
			// removed it.
			Object.DontDestroyOnLoad(new GameObject("region_music"));
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			System.Func<string, QuestNodeStatus> node = id => player.state.quests.current["scene_actions"].nodes[id].status;

			// template is left out: that node stays active.
			foreach (string id in new[] { "audio", "events", "bundle", "modes" })
				Assert.True(start.runUntil(() => node(id) == QuestNodeStatus.finished), id);

			Assert.NotNull(GameObject.Find("quest_music"));
			Assert.Null(GameObject.Find("region_music"));
			Assert.True(start.runUntil(() => AudioHelper.currentMusicEvent == "SetQuestMusic"));
			// the enum's event when no custom one is given, else the custom one only
			Assert.Equal(new[] { "region_complete", "custom:scene_actions_done" }, sent);
			// the template action never ends its node
			Assert.Equal(QuestNodeStatus.active, node("template"));
			Assert.False(player.state.flags.ContainsKey("scene_actions_template_passed"));
		}

		[Fact]
		public void a_node_sets_the_oceans_keyword_turns_the_click_background_off_taps_a_region_object_and_flies_the_camera_to_an_object()
		{
			using ServerStart start = ServerStart.withActiveQuest("scene_actions", Nodes);
			// the region's chest as the real scene holds it, in the main camera's view (a tap on a label out of view only moves the camera)
			GameObject chest = new GameObject("chest_1");
			// A z of 30 keeps the chest within the main camera's view. A tap on a label out of
			// view would only move the camera.
			chest.transform.position = new Vector3(0f, 0f, 30f);
			chest.AddComponent<SceneObject>();
			Object.DontDestroyOnLoad(chest);
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			Material ocean = new GameObject("PlaneOcean").AddComponent<MeshRenderer>().material;
			UnityEngine.UI.Button background = new GameObject("ClickBackground").AddComponent<UnityEngine.UI.Button>();
			new GameObject("fly_target").transform.position = new Vector3(40f, 0f, 25f);
			PlaneCameraController camera = Object.FindObjectOfType<PlaneCameraController>();
			// the map camera stays within its bounds: the region's bounds cover the target
			camera.CameraBounds = new Bounds(Vector3.zero, new Vector3(1000f, 100f, 1000f));
			// Gold is read before the tap. The chest's tap must add exactly 150.
			long gold = player.state.wealth.gold;

			// the node waits for its counter, set once the scene holds its objects
			player.state.counters["scene_ready"] = 1;
			// The counter is written directly, so counter_changed has to be dispatched by hand for
			// the node to see it.
			start.ioc.getClass<IEventDispatcher>().executeEvent("counter_changed", null);

			// the camera flies at the map's idle moment: the windows that open over the map are closed
			GameGUI.IGUIManager gui = start.ioc.getClass<GameGUI.IGUIManager>();
			Assert.True(start.runUntil(() =>
			{
				// Whatever window is open is closed on each tick, until the scene node finishes.
				gui.currentWindow?.close();
				return player.state.quests.current["scene_actions"].nodes["scene"].status == QuestNodeStatus.finished;
			}));
			Assert.True(ocean.IsKeywordEnabled("OCEAN_STORM"));
			Assert.False(background.enabled);
			Assert.True(start.runUntil(() => player.state.wealth.gold == gold + 150));
			// The target (40, 0, 25) lies inside the 1000 x 1000 bounds centred on the origin, so
			// the camera is not clamped short of it.
			Assert.Equal(new Vector3(40f, 0f, 25f), camera.LookAtTarget.position);
		}
	}
}
