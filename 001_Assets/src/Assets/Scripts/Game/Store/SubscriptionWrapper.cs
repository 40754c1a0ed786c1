using Data.GameObjects;

namespace Game.Store
{
	/// <summary>
	/// Подписка в магазине: шаблон из subscriptions.json и её состояние у игрока
	/// </summary>
	public class SubscriptionWrapper
	{
		public string id;
		/// <summary>Шаблон подписки</summary>
		public Subscription subscriptionProduct;
		/// <summary>Подписка игрока (null - не куплена)</summary>
		public GOSubscription subscription;

		public bool isActive
		{
			get { return subscription != null && subscription.isActive; }
		}

		public bool isClaimable
		{
			get { return subscription != null && subscription.isClaimable; }
		}
	}
}
