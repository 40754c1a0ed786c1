/*
 * Store item for a special offer. It hides its claim button, shows a localized name and a bundled
 * image, and then fills either booster chances or pack rewards from its product.
 */
using System;
using Game.Auxiliary;
using GameGUI;

namespace Game.Store
{
	/// <summary>
	/// Товар особого (праздничного) предложения на странице категорий магазина: сундук или пак события
	/// </summary>
	public class SpecialShopItem : ShopIItem
	{
		private const string ShopLocalePath = "dialog/shop/item/{0}/{1}";

		public void SetEnvironment(Action<ShopIItem> onClaimButtonClick, Action<ShopIItem> onBuyButtonClick)
		{
			// Passes no statistic or restore handler, and false as the last argument.
			SetEnvironment(onClaimButtonClick, onBuyButtonClick, null, null, false);
		}

		public override void generateItem(StoreEntry data)
		{
			claimButton.gameObject.SetActive(false);

			_nameText.text = _localization.instance.localizedOrKey(string.Format(ShopLocalePath, data.itemId, "name"));
			_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop",
				string.IsNullOrEmpty(data.wrapper.client.img_id) ? data.itemId : data.wrapper.client.img_id);

			// The booster wins when both are present; with neither, only the name and image are
			// set.
			if (data.wrapper.booster != null)
			{
				updateChances(data.wrapper, data.category == ProductCategory.avatars);
			}
			else if (data.wrapper.pack != null)
			{
				setRewards(BonusesHelper.addBonuses(data.wrapper.pack.items));
			}
		}
	}
}
