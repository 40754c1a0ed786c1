using Data.Settings;
using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>A quest node's client actions branch on conditions: the region screen opened, a default region, the current screen.</summary>
	public class QuestConditionTests
	{
		[Fact]
		public void a_node_waits_for_the_region_screen_and_runs_only_the_branches_whose_conditions_hold()
		{
			using ServerStart start = ServerStart.withActiveQuest("screen_checks", "check");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());

			Assert.True(start.runUntil(() => player.state.quests.current["screen_checks"].nodes["check"].status == Data.GameObjects.QuestNodeStatus.finished));
			// The expected branch follows the device's saved currentMission: exactly one of the
			// two region flags is set, never both.
			bool hasDefaultRegion = !string.IsNullOrEmpty(start.ioc.getClass<IGameModel>().remoteLoad("currentMission"));

			Assert.Equal(hasDefaultRegion, player.state.flags.ContainsKey("screen_checks_default_region"));
			Assert.Equal(!hasDefaultRegion, player.state.flags.ContainsKey("screen_checks_no_default_region"));
			// The region screen is open when the node runs, so the global-map and not-on-region
			// branches never set their flags.
			Assert.False(player.state.flags.ContainsKey("screen_checks_on_global_map"));
			Assert.False(player.state.flags.ContainsKey("screen_checks_not_on_region"));
			IGameSettings settings = start.ioc.getClass<IGameSettings>();
			// blood_active is off after the run, and it stays off on the device until it is saved
			// back on.
			Assert.False(settings.settings.blood_active);
			// the setting is kept on the device: back on for the later starts
			settings.settings.blood_active = true;
			settings.save();
		}
	}
}
