using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Session
{
	/// <summary>Log in and load the game: Bootstrap, GameController's router, meta, sign-in, data download and game start, to the first region.</summary>
	public class LoginTests
	{
		[Fact]
		public void the_start_signs_in_loads_the_data_and_opens_the_first_region_with_the_worlds_player()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());

				IPlayerState player = start.ioc.getClass<IPlayerState>();
				Assert.True(player.inited);
				Assert.Equal("1001", player.id);
				Assert.Equal("Captain Flint", player.state.nickname);
				Assert.Equal(5000, player.state.wealth.gold);
				Assert.Equal(new[] { "captain", "gunner" }, player.playerTeam);
				Assert.NotNull(start.ioc.getClass<Game.Mission.IMissionHelper>().getActiveMission(ServerStart.FirstRegion));
			}
		}
	}
}
