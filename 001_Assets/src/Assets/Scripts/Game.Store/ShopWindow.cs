/*
 * Window for one store category. show builds a StoreScreenItemsViewModel over the items list after
 * applying the swaps and narrows it to the category's product categories. Each time the view model
 * reports a state change, the window rebuilds one item view per entry from the matching prefab.
 * Item buttons call back into claim, buy, restore and a click statistic: buying is passed on
 * through onBuyClick, while restore and claim go to model. show and the handlers read items, model
 * and swapItems, so these are set before show. A clan refresh countdown runs on the shared GUI
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GameGUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Окно категории магазина: товары категории (сундуки, валюта, паки, подписки, корабли, клановые товары)
	/// </summary>
	public class ShopWindow : BulkyWindow
	{
		private const string LogTag = "ShopWindow";
		private const string TitleLocalePath = "dialog/shop_categories/category";

		[SerializeField] private ChestShopItem _chestItemPrefab = null;
		[SerializeField] private CurrencyShopItem _currencyItemPrefab = null;
		[SerializeField] private ShipShopItem _shipItemPrefab = null;
		[SerializeField] private ClanShopItem _clanItemPrefab = null;
		[SerializeField] private TextMeshProUGUI _titleText = null;
		[SerializeField] private GameObject _clanTimer = null;
		[SerializeField] private Text _clanTimerText = null;

		public Action<ProductWrapper, ShopIItem, Action> onBuyClick;
		public StoreScreenModel model;
		public IList<ProductWrapper> items;
		/// <summary>Товары, показанные вместо других (id -> id), задаются квестом</summary>
		public Dictionary<string, string> swapItems;

		public ProductCategory category { get; private set; }

		private readonly List<ShopIItem> _shopItems = new List<ShopIItem>();
		private StoreScreenItemsViewModel _viewModel;
		private float _openTime;

		private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

		protected override void Awake()
		{
			base.Awake();
			// The serialized prefabs are templates that stay hidden; updateItems activates each
			// copy.
			_chestItemPrefab.gameObject.SetActive(false);
			_currencyItemPrefab.gameObject.SetActive(false);
			_shipItemPrefab.gameObject.SetActive(false);
			_clanItemPrefab.gameObject.SetActive(false);
			_clanTimer.SetActive(false);
		}

		protected override void OnDestroy()
		{
			// Unsubscribes before the base teardown so a late state change cannot rebuild items on
			// a destroyed window.
			disposeViewModel();
			base.OnDestroy();
		}

		public void show(ProductCategory category)
		{
			this.category = category;
			// Start time for the seconds-since-open value sent with click statistics.
			_openTime = Time.time;
			_titleText.text = _localization.instance.localizedOrKey(TitleLocalePath, "title", category.ToString());

			// Disposing the previous view model stops its events before a new one replaces it when
			// show runs again.
			disposeViewModel();
			_viewModel = new StoreScreenItemsViewModel(swapped(items));
			_viewModel.onStateChanged += updateItems;
			_viewModel.setCategory(categoriesOf(category), false);
			updateItems();
			base.show();
		}

		/// <summary>
		/// Время до обновления кланового магазина, в секундах
		/// </summary>
		public void setClanTimer(long seconds)
		{
			// Zero or fewer seconds hides the timer.
			_clanTimer.SetActive(seconds > 0);
			// Removing first also stops an old countdown when the new value is zero or less.
			_guiTimer.instance.tryRemoveTimer(_clanTimerText);
			if (seconds > 0)
			{
				_guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_clanTimerText, seconds)
					.apply(time => TimeFormatter.formatTimeLong(time)));
			}
		}

		private static List<string> categoriesOf(ProductCategory category)
		{
			switch (category)
			{
				// premium also lists subscriptions and heroes also lists avatars; every other
				// category lists only itself.
				case ProductCategory.premium:
					return new List<string> { ProductCategory.subscription.ToString(), ProductCategory.premium.ToString() };
				case ProductCategory.heroes:
					return new List<string> { ProductCategory.heroes.ToString(), ProductCategory.avatars.ToString() };
				default:
					return new List<string> { category.ToString() };
			}
		}

		private IList<ProductWrapper> swapped(IList<ProductWrapper> products)
		{
			if (swapItems == null || swapItems.Count == 0)
			{
				// The same list instance is returned when no swaps are set.
				return products;
			}
			var result = new List<ProductWrapper>();
			foreach (var product in products)
			{
				string to;
				// A product is swapped only when its target id is in the list, and the target
				// keeps its own slot too: [A, B] with A -> B gives [B, B], while A -> X with no X
				// keeps A.
				if (swapItems.TryGetValue(product.id, out to) && products.Any(x => x.id == to))
				{
					result.Add(products.First(x => x.id == to));
				}
				else
				{
					result.Add(product);
				}
			}
			return result;
		}

		private void updateItems()
		{
			// Every state change destroys and rebuilds all item views.
			clearItems();
			for (var i = 0; i < _viewModel.count; i++)
			{
				var wrapper = _viewModel.getItem(i);
				// Enum.Parse throws when the category name is not a ProductCategory member.
				var itemCategory = (ProductCategory)Enum.Parse(typeof(ProductCategory), wrapper.client.category);
				var item = createItem(itemCategory);
				item.SetEnvironment(claim, buy, buyClickStat, restore, true);
				item.Init(new StoreEntry
				{
					itemId = wrapper.id,
					wrapper = wrapper,
					category = itemCategory,
					isAvailableOnStart = true,
					layoutSpacing = 0
				});
				item.gameObject.SetActive(true);
				_shopItems.Add(item);
			}
		}

		private ShopIItem createItem(ProductCategory itemCategory)
		{
			switch (itemCategory)
			{
				// heroes and avatars share the chest prefab; any category not listed uses the
				// currency prefab.
				case ProductCategory.ship:
					return GUIUtils.dupe(_shipItemPrefab);
				case ProductCategory.clan:
					return GUIUtils.dupe(_clanItemPrefab);
				case ProductCategory.heroes:
				case ProductCategory.avatars:
					return GUIUtils.dupe(_chestItemPrefab);
				default:
					return GUIUtils.dupe(_currencyItemPrefab);
			}
		}

		private void clearItems()
		{
			foreach (var item in _shopItems)
			{
				Destroy(item.gameObject);
			}
			_shopItems.Clear();
		}

		private void disposeViewModel()
		{
			if (_viewModel != null)
			{
				_viewModel.onStateChanged -= updateItems;
				_viewModel.Dispose();
				_viewModel = null;
			}
		}

		private void buyClickStat(ShopIItem item)
		{
			// Elapsed time is counted in seconds from the last show.
			StoreHelper.shopStat("buy_click", item.Data.itemId, false, item.Data.category.ToString(), item.Data.wrapper.option,
				Time.time - _openTime, item.Data.isRealBuy);
		}

		private void buy(ShopIItem item)
		{
			if (onBuyClick != null)
			{
				// No completion callback is passed on.
				onBuyClick(item.Data.wrapper, item, null);
			}
		}

		private void restore(ShopIItem item)
		{
			StoreHelper.shopStat("restore_click", item.Data.itemId, true, item.Data.category.ToString(), null,
				Time.time - _openTime, item.Data.isRealBuy);
			model.restore();
		}

		private void claim(ShopIItem item)
		{
			model.claimSubscription(item.Data.wrapper, recompense =>
			{
				// The reward is shown from the claim button's position, then the store content is
				// updated.
				RewardBlender.load().showUI(item.claimButton.transform.position, recompense);
				StoreHelper.updateStoreContent(this);
			});
		}
	}
}
