/*
 * Seeds the server's world with a mercenary reward of 250 gold and claims it through
 * IRecompenseAccruer. The gold is already in the player's state once the answer arrives, but the
 * accruer still counts it as pending. Disposing of the returned handle clears the pending amount
 * and raises onRecompenseChanged.
 */
using Data.Server.Mercenary;
using Game.Tests.Utilities;
using Server.Auxiliary;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>Rewards that the server's answers carry, held back by RecompenseAccruer until the player has seen them.</summary>
	public class RecompenseTests
	{
		[Fact]
		public void a_reward_in_an_answer_is_granted_and_held_pending_until_its_handle_is_disposed()
		{
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"merc_reward\": {\"event_id\": 3, \"reward\": {\"gold\": 250}}}}"))
			{
				Assert.True(start.toFirstRegion());
				IRecompenseAccruer accruer = start.ioc.getClass<IRecompenseAccruer>();
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				RecompenseHandle handle = null;

				accruer.sendWithDeferredAccrue(new SMMercenaryClaimReward(), received => handle = received);

				Assert.True(start.runUntil(() => handle != null, 10));
				Assert.Equal(250, handle.recompense.gold);
				// 5000 starting gold plus the 250 reward: the state holds the reward before the
				// player has seen it.
				Assert.Equal(5250, player.state.wealth.gold);
				Assert.Equal(250, accruer.totalPending.gold);

				int[] shown = null;
				// Subscribed after the answer, so only the change from disposing of the handle is
				// recorded.
				accruer.onRecompenseChanged += (before, after) => shown = new[] { before.gold, after.gold };
				handle.Dispose();

				Assert.Equal(0, accruer.totalPending.gold);
				// The change runs from 5000 to 5250, the gold without and then with the reward.
				Assert.Equal(new[] { 5000, 5250 }, shown);
			}
		}
	}
}
