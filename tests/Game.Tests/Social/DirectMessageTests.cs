/*
 * Starts with a direct message worth 50 gold in the world, waits for its window at the region, and
 * checks that the claim button adds the gold and marks the message read.
 */
using System.Linq;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>A system message with a reward, shown at the region's start against the server stand-in.</summary>
	public class DirectMessageTests
	{
		[Fact]
		public void a_direct_message_reward_is_claimed_into_the_players_wealth_and_the_message_is_closed()
		{
			// dm2 is open with a reward of 50 gold, so its window comes up at the region's start.
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"direct_messages\": {\"dm2\": {\"title\": \"Prize\", \"message\": \"For your valour\", \"status\": \"open\", \"rewards\": [[\"gold\", 50]], \"created_at\": 1764550000}}}}"))
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				Assert.True(start.runUntil(() => gui.currentWindow is DirectMessageWindow));
				DirectMessageWindow window = (DirectMessageWindow) gui.currentWindow;
				Button claim = field<Button>(window, "claimButton");
				Assert.True(claim.gameObject.activeSelf);

				IPlayerState player = start.ioc.getClass<IPlayerState>();
				// Gold is read just before the claim, so the check is relative: 50 more than
				// before, whatever the starting amount.
				int gold = player.state.wealth.gold;
				claim.onClick.Invoke();

				Assert.True(start.runUntil(() => player.state.wealth.gold == gold + 50));
				Assert.Equal("read", player.state.direct_messages["dm2"].status);
				// No open message with this title is left.
				Assert.DoesNotContain(player.state.direct_messages.Values, message => message.title == "Prize" && message.status == "open");
			}
		}
	}
}
