using System.Collections.Generic;
using System.Linq;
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
			int idleFrames = 0;
			Assert.True(start.runUntil(() =>
			{
				if (gui.currentWindow != null)
					gui.currentWindow.close(true, false);
				return ++idleFrames > 10;
			}));
			StoreHelper.showStore(ProductCategory.premium);
			Assert.True(start.runUntil(() => gui.currentWindow is ShopWindow));
			Engine.frame();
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
				start.ioc.getClass<IStoreBinding>().onPurchaseError += (transaction, product, error) => errors.Add(product + ": " + error);
				item.subscriptionInfoButton.onClick.Invoke();
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				Assert.True(start.runUntil(() => gui.currentWindow is SubscriptionWindow));
				field<Button>(gui.currentWindow, "_buyButton").onClick.Invoke();
				Assert.True(start.runUntil(() => errors.Count > 0));
				Assert.Equal(new[] {"com.pirates.monthly: cancelled"}, errors);
				Assert.Null(start.ioc.getClass<IPlayerState>().state.subscriptions?.active?.Keys.FirstOrDefault());
			}
		}
	}
}
