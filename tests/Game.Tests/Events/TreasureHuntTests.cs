using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests.PvP;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.TreasureHunt;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Events
{
	/// <summary>The treasure hunt from the region's button: the hunts of the event, a hunt picked, its log</summary>
	public class TreasureHuntTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		public TreasureHuntTests(RegionStart region)
		{
			_start = region.start;
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
		}

		[Fact]
		public void a_hunt_is_picked_and_its_mission_starts_with_the_players_team_in_the_log()
		{
			ITreasureHuntModel model = _start.ioc.getClass<ITreasureHuntModel>();
			Assert.True(model.isEventsAvalible());
			Assert.False(model.isEventAvalible("tortuga_hunt"));

			// what the window's "select" does: the presenter runs the hunt, then goes to its fight
			bool answered = false;
			model.runEvent("tortuga_hunt", answer => answered = !answer.error);
			Assert.True(_start.runUntil(() => answered));

			Assert.True(model.isEventAvalible("tortuga_hunt"));
			TreasureHuntEventWrapper hunt = new TreasureHuntEventWrapper("tortuga_hunt");
			Assert.Equal(Data.GameObjects.THStatus.active, hunt.getStatus());
			Assert.NotNull(hunt.missionWrapper.mission);
			Assert.Equal(new[] { "tavern_brawl" }, hunt.missionWrapper.mission.active_episodes.ToArray());
			Data.GameObjects.GOTreasureHuntLogItem entry = _player.state.thunt.log.Last();
			Assert.Equal(_player.id, entry.user_id);
			Assert.Equal(new[] { "captain", "gunner" }, entry.team.Select(x => x.id).ToArray());

			// a second hunt while one runs is refused
			bool refused = false;
			model.runEvent("tortuga_hunt", answer => refused = answer.error);
			Assert.True(_start.runUntil(() => refused));
		}
	}
}
