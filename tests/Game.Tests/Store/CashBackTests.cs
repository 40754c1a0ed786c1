using Game.Store;
using Game.Tests.Utilities;
using GameGUI;
using TMPro;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Store
{
	/// <summary>The cash-back category of the store: what the player's stashes hold, claimed through the quest "quest_cashback"</summary>
	public class CashBackTests
	{
		// the stashes as the server holds them after the buffs have filled them, and the cash-back quest ready to claim
		private const string World = "{\"player\": {\"quests\": {\"current\": {\"quest_cashback\": {\"status\": \"finished\", \"nodes\": {}, \"start_quest\": 0}}}, " +
			"\"stash\": {\"by_name\": {\"buff_stash_gold\": {\"gold\": 1500}, \"buff_stash_premium\": {\"premium\": 15}}}}}";

		[Fact]
		public void the_cash_back_category_gives_what_the_stashes_hold_once_then_waits_its_cooldown()
		{
			using (ServerStart start = ServerStart.withWorldParts(World))
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// The start's own windows are closed, so the categories window can become the
				// current one.
				Assert.True(start.closeWindows());
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				// Baselines: the test checks gains of exactly what the stashes held.
				int gold = player.state.wealth.gold, premium = player.state.wealth.premium;

				// the shop button of the transition panel opens the categories
				StoreHelper.showAnyCategoryStore();
				Assert.True(start.runUntil(() => gui.currentWindow is ShopCategoriesWindow));
				ShopCategory cashBack = field<ShopCategory>(gui.currentWindow, "_cashBackItem");
				Assert.Equal("cash_back", cashBack.name);
				Button claim = field<Button>(cashBack, "_claimBtn");
				Assert.True(claim.gameObject.activeSelf);
				// The category shows the premium stash: 15.
				Assert.Equal("15", field<TextMeshProUGUI>(cashBack, "_rewardPrem").text);

				claim.onClick.Invoke();

				// The claim goes to the server, so the test waits for the gold. Premium has come
				// with the same answer.
				Assert.True(start.runUntil(() => player.state.wealth.gold == gold + 1500));
				Assert.Equal(premium + 15, player.state.wealth.premium);
				// The claim empties every stash.
				Assert.Empty(player.state.stash.by_name);
				// After the claim the cooldown button takes the claim button's place.
				Assert.True(start.runUntil(() => field<Button>(cashBack, "_coolDownButton").gameObject.activeSelf));
				Assert.False(claim.gameObject.activeSelf);
			}
		}
	}
}
