/*
 * Wraps one store item, which may be a booster, pack, offer or clan store product, and resolves
 * shared properties by checking these sources in a fixed order. Product id and discount look at
 * the offer first, then the booster, then the pack; price and client look at the booster, then the
 * pack, then the clan product. An item with none of these reports clan_store, a null price and a
 * blank ProductClient. Display properties such as order and image positions all come from client,
 * so an item with only an offer gets default values there.
 */
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game.Auxiliary;
using Plugins.StoreCommon;

namespace Game.Store
{
	/// <summary>
	/// Товар магазина: сундук, пак, предложение (оффер) или товар кланового магазина,
	/// с продуктом стора платформы, если он продаётся за деньги
	/// </summary>
	public struct ProductWrapper
	{
		private const string BoosterType = "booster";
		private const string PackType = "pack";
		private const string OfferType = "offer";
		private const string ClanProductType = "clan_store";

		public readonly string id;
		/// <summary>Вариант пакового предложения (пусто - предложение без вариантов)</summary>
		public readonly string option;
		public readonly Booster booster;
		public readonly Pack pack;
		public readonly OfferData offer;
		/// <summary>Продукт стора платформы</summary>
		public readonly StoreProduct product;
		public readonly ClanStoreProduct clanProduct;
		public readonly SubscriptionWrapper subscription;
		/// <summary>Почему товар недоступен (null - доступен)</summary>
		public readonly string lockReason;

		public ProductWrapper(string id, string option, Booster booster, Pack pack, OfferData offer, StoreProduct product,
			ClanStoreProduct clanProduct, SubscriptionWrapper subscription, string lockReason)
		{
			this.id = id;
			this.option = option;
			this.booster = booster;
			this.pack = pack;
			this.offer = offer;
			this.product = product;
			this.clanProduct = clanProduct;
			this.subscription = subscription;
			this.lockReason = lockReason;
		}

		/// <summary>Товар стора платформы (пусто - покупка за внутриигровую валюту)</summary>
		public string productId
		{
			get
			{
				if (offer != null)
				{
					// A non-empty option takes the product id from that entry in offer.options
					// instead of from the offer itself.
					return string.IsNullOrEmpty(option) ? offer.product_id : offer.options[option].product_id;
				}
				if (booster != null)
				{
					return booster.product_id;
				}
				if (pack != null)
				{
					return pack.product_id;
				}
				return null;
			}
		}

		public string itemType
		{
			get
			{
				if (offer != null)
				{
					return OfferType;
				}
				if (booster != null)
				{
					return BoosterType;
				}
				if (pack != null)
				{
					return PackType;
				}
				return ClanProductType;
			}
		}

		public string itemIdent
		{
			// Offers are identified by their ident; every other item is identified by the wrapper
			// id.
			get { return offer != null ? offer.ident : id; }
		}

		/// <summary>Цена во внутриигровой валюте</summary>
		public RecompenseHelper price
		{
			get
			{
				if (booster != null)
				{
					return booster.price;
				}
				if (pack != null)
				{
					return pack.price;
				}
				if (clanProduct != null)
				{
					return clanProduct.price;
				}
				return null;
			}
		}

		public ProductClient client
		{
			get
			{
				if (booster != null)
				{
					return booster.client;
				}
				if (pack != null)
				{
					return pack.client;
				}
				if (clanProduct != null)
				{
					// Clan products have no client data of their own, so every read builds a new
					// ProductClient that carries only the clan category.
					return new ProductClient { category = ProductCategory.clan.ToString() };
				}
				return new ProductClient();
			}
		}

		public int discountRate
		{
			get
			{
				if (offer != null)
				{
					// Offer discounts follow the same option rule as productId; other items use
					// client.discount_rate, which is 0 for clan products and for empty wrappers.
					return string.IsNullOrEmpty(option) ? offer.client.discount_rate : offer.client.options[option].discount_rate;
				}
				return client.discount_rate;
			}
		}

		public bool isSubscription
		{
			// Only a pack's is_subscription flag counts here.
			get { return pack != null && pack.is_subscription; }
		}

		public int order
		{
			get { return client.order; }
		}

		public bool oneTime
		{
			get { return client.one_time; }
		}

		public string questForFree
		{
			get { return client.quest_for_free; }
		}

		public Position2D glow_pos
		{
			get { return client.glow_pos; }
		}

		public Position2D image_size
		{
			get { return client.image_size; }
		}

		public Position2D image_pos
		{
			get { return client.image_pos; }
		}
	}
}
