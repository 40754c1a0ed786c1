using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game.Store;
using Game.Tests.Utilities;
using GameGUI;
using Platform.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Store
{
	/// <summary>The subscriptions of the store's premium category (files/subscriptions.json), each from a start of its own</summary>
	public class SubscriptionTests
	{
		// the premium category of the store, opened as the categories window opens it, once the start's windows are closed
		private static CurrencyShopItem openSubscription(ServerStart start)
		{
			Assert.True(start.toFirstRegion());
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			Assert.True(start.closeWindows());
			// Windows are closed first so the opened shop becomes the current window and the cast
			// below holds.
			StoreHelper.showStore(ProductCategory.premium);
			Assert.True(start.runUntil(() => gui.currentWindow is ShopWindow));
			// One more frame after the shop appears, before its items are searched.
			Engine.frame();
			// Inactive children are included, then filtered on activeSelf. Single fails when no
			// item, or more than one, is a shown subscription.
			return ((ShopWindow) gui.currentWindow).GetComponentsInChildren<CurrencyShopItem>(true).Single(x => x.Data != null && x.Data.wrapper.isSubscription && x.gameObject.activeSelf);
		}

		[Fact]
		public void a_subscription_not_bought_shows_its_info_and_its_buy_goes_to_the_platform_store_that_answers_unpaid()
		{
			using (ServerStart start = new ServerStart())
			{
				CurrencyShopItem item = openSubscription(start);
				Assert.Equal("captain_monthly", item.Data.wrapper.subscription.id);
				Assert.False(item.Data.wrapper.subscription.isActive);
				Assert.True(item.subscriptionInfoButton.gameObject.activeSelf);
				Assert.False(item.claimButton.gameObject.activeSelf);

				List<string> errors = new List<string>();
				// Registered before the buy click so that an error arriving on the first step is
				// still caught.
				start.ioc.getClass<IStoreBinding>().onPurchaseError += (transaction, product, error) => errors.Add(product + ": " + error);
				item.subscriptionInfoButton.onClick.Invoke();
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				Assert.True(start.runUntil(() => gui.currentWindow is SubscriptionWindow));
				field<Button>(gui.currentWindow, "_buyButton").onClick.Invoke();
				Assert.True(start.runUntil(() => errors.Count > 0));
				// The error names the platform store's product id, not the subscription id
				// "captain_monthly".
				Assert.Equal(new[] {"com.pirates.monthly: cancelled"}, errors);
				// The null-conditionals let both a missing subscriptions block and an empty active
				// map pass as "none active".
				Assert.Null(start.ioc.getClass<IPlayerState>().state.subscriptions?.active?.Keys.FirstOrDefault());
			}
		}

		// captain_monthly bought a while ago, as the server holds it (the purchase itself is never paid on the stand-in)
		private static ServerStart withSubscription(long sinceLastAccrual, string rewards)
		{
			long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// Expiry is 20 days ahead (20 × 86400 = 1,728,000 s). The last accrual lies
			// sinceLastAccrual seconds back, under the key as the server state names it.
			return ServerStart.withWorldParts("{\"player\": {\"subscriptions\": {\"active\": {\"captain_monthly\": {\"expired_at\": " + (now + 20 * 86400) +
				", \"last_accure\": " + (now - sinceLastAccrual) + ", \"rewards\": " + rewards + "}}}}}");
		}

		private static CurrencyShopItem shownSubscription(ServerStart start)
		{
			return ((ShopWindow) start.ioc.getClass<IGUIManager>().currentWindow).GetComponentsInChildren<CurrencyShopItem>(true)
				.Single(x => x.Data != null && x.Data.wrapper.isSubscription && x.gameObject.activeSelf);
		}

		[Fact]
		public void an_active_subscriptions_days_reward_is_claimed_once_then_it_waits_for_its_next_day()
		{
			// Last accrual an hour ago, so this day's reward is still waiting to be claimed.
			using (ServerStart start = withSubscription(3600, "{\"premium\": 10, \"gold\": 500}"))
			{
				CurrencyShopItem item = openSubscription(start);
				Assert.True(item.Data.wrapper.subscription.isActive);
				Assert.True(item.claimButton.gameObject.activeSelf);
				Assert.False(item.subscriptionInfoButton.gameObject.activeSelf);
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				int gold = player.state.wealth.gold, premium = player.state.wealth.premium;

				item.claimButton.onClick.Invoke();

				// Gold and premium come in one answer, so waiting on gold is enough before
				// checking premium.
				Assert.True(start.runUntil(() => player.state.wealth.gold == gold + 500));
				Assert.Equal(premium + 10, player.state.wealth.premium);
				// the store shows it again: active, its cooldown till the next day instead of the claim
				Assert.True(start.runUntil(() => !shownSubscription(start).claimButton.gameObject.activeSelf));
				// Each read searches the shop anew, rather than trusting the item found before the
				// claim.
				Assert.True(shownSubscription(start).cooldownButton.gameObject.activeSelf);
				Assert.True(shownSubscription(start).Data.wrapper.subscription.isActive);
			}
		}

		[Fact]
		public void a_subscriptions_next_day_brings_its_reward_from_the_data_to_claim()
		{
			// claimed a day ago: the client checks the subscriptions at its next accrual, and the server accrues the day's reward
			using (ServerStart start = withSubscription(86400 + 5, "{}"))
			{
				CurrencyShopItem item = openSubscription(start);
				// The claim button shows only once the accrual has run, so this waits for it.
				Assert.True(start.runUntil(() => shownSubscription(start).claimButton.gameObject.activeSelf));
				GOSubscription subscription = start.ioc.getClass<IPlayerState>().state.subscriptions.active["captain_monthly"];
				// The state held "rewards": {}, so 500 and 10 can only come from the
				// subscription's data.
				Assert.Equal(500, subscription.rewards.gold);
				Assert.Equal(10, subscription.rewards.premium);
			}
		}
	}
}
