/*
 * Runs quest nodes whose client actions change the region, each test on its own start disposed at
 * the end of the test. The first test starts actions_tour with three active nodes and waits for
 * the nodes that can finish, then checks the camera, the node still left open, the flags set by
 * the story and dialog branches, and the open window. The second builds the player's missions and
 * an encounters_cancel quest from JSON and checks which missions remain once its node finishes.
 */
using Data.GameObjects;
using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>A quest node's client actions change the region: the camera's FOV, ending another node, branches on the active stories and the open dialog.</summary>
	public class QuestActionsTests
	{
		[Fact]
		public void a_node_sets_the_region_cameras_fov_ends_a_neverending_node_and_branches_on_the_story_and_the_dialog()
		{
			using ServerStart start = ServerStart.withActiveQuest("actions_tour", "hold_forever", "hold", "tour");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			// Reads the current state on every call, so runUntil sees a node's status change; a
			// missing quest or node throws.
			System.Func<string, QuestNodeStatus> node = id => player.state.quests.current["actions_tour"].nodes[id].status;

			// "tour" is awaited first, then "hold", which the check below says only that other
			// node ends.
			Assert.True(start.runUntil(() => node("tour") == QuestNodeStatus.finished));
			Assert.True(start.runUntil(() => node("hold") == QuestNodeStatus.finished));

			// The region camera is found by its object name, TargetCamera.
			Assert.Equal(35f, UnityEngine.GameObject.Find("TargetCamera").GetComponent<UnityEngine.Camera>().fieldOfView);
			// neverend keeps its node open: "hold" is ended only by the other node's node_end, "hold_forever" by no one
			Assert.Equal(QuestNodeStatus.active, node("hold_forever"));
			Assert.False(player.state.flags.ContainsKey("actions_tour_hold_passed"));
			Assert.False(player.state.flags.ContainsKey("actions_tour_neverend_passed"));
			// With a node still active, the quest as a whole remains active.
			Assert.Equal(QuestStatus.active, player.state.quests.current["actions_tour"].status);
			// the build has no version: the rate window waits for one and saves nothing
			Assert.True(string.IsNullOrEmpty(start.ioc.getClass<IGameModel>().remoteLoad("rate_us_data")));
			// sc_region_1's active episodes hold tavern_brawl, not sunken_ship
			Assert.False(player.state.flags.ContainsKey("actions_tour_sunken_ship"));
			// Only one of the story flags is set: tavern_brawl, and neither the sunken_ship nor
			// the no_story branch.
			Assert.True(player.state.flags.ContainsKey("actions_tour_tavern_brawl"));
			Assert.False(player.state.flags.ContainsKey("actions_tour_no_story"));
			// The dialog branch depends on this window: the in_direct_messages flag is set and
			// in_another_dialog is not.
			Assert.Equal("DirectMessageWindow", start.ioc.getClass<GameGUI.IGUIManager>().currentWindow.name);
			Assert.True(player.state.flags.ContainsKey("actions_tour_in_direct_messages"));
			Assert.False(player.state.flags.ContainsKey("actions_tour_in_another_dialog"));
		}

		[Fact]
		public void cancel_encounters_cancels_the_missions_that_lack_the_encounter_whose_battle_was_won()
		{
			using ServerStart start = ServerStart.withWorldParts(@"{""player"": {
				""missions"": {""active"": {
				""patrol@sc_region_1"": {""id"": ""patrol@sc_region_1"", ""level"": 1, ""active_episodes"": [], ""finished_episodes"": [], ""episodes"": {}, ""encounter"": {""ambush"": {""l"": 2}}},
				""tortuga_2"": {""id"": ""tortuga_2"", ""level"": 1, ""active_episodes"": [], ""finished_episodes"": [], ""episodes"": {}},
				""tortuga_3"": {""id"": ""tortuga_3"", ""level"": 1, ""active_episodes"": [], ""finished_episodes"": [], ""episodes"": {""patrol@sc_region_1"": {}}}}},
				""quests"": {""current"": {""encounters_cancel"":
				{""status"": ""active"", ""start_quest"": 1764547300, ""nodes"": {""cancel"": {""status"": ""active"", ""needs_client_actions"": ""init""}}}}}}}");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());

			// The node finishing comes first; the removal of tortuga_2 is waited for separately
			// because it can show up later.
			Assert.True(start.runUntil(() => player.state.quests.current["encounters_cancel"].nodes["cancel"].status == QuestNodeStatus.finished));
			Assert.True(start.runUntil(() => !player.state.missions.active.ContainsKey("tortuga_2")));

			Assert.True(player.state.flags.ContainsKey("encounters_cancel_done"));
			// tortuga_1 is absent from the JSON as well.
			Assert.False(player.state.missions.active.ContainsKey("tortuga_1"));
			// tortuga_3, whose episodes hold patrol@sc_region_1, stays, while tortuga_2, with no
			// episodes, is removed.
			Assert.True(player.state.missions.active.ContainsKey("tortuga_3"));
			Assert.True(player.state.missions.active.ContainsKey("patrol@sc_region_1"));
			// sc_region_1 is not in the injected JSON, yet it is expected among the active
			// missions.
			Assert.True(player.state.missions.active.ContainsKey("sc_region_1"));
		}
	}
}
