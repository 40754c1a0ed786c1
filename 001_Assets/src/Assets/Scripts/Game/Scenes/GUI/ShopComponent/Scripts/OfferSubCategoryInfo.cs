/*
 * Shows one pack of a shop category: picture from the Shop bundle by item id, description text,
 * and the reward list built from the pack's items.
 */
using Data;
using Game.Auxiliary;
using GameGUI;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Пак в категории магазина: картинка и описание пака, что в нём лежит
	/// </summary>
	public class OfferSubCategoryInfo : MonoBehaviour
	{
		private const string PackLocalePath = "dialog/shop/item/{0}/{1}";

		[SerializeField] private Image _image;
		[SerializeField] private TextMeshProUGUI _descriptionText;
		[SerializeField] private RewardPanel _rewards;

		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		public void init(string itemId, RecompenseHelper items)
		{
			_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", itemId);
			// Example: item pack1 reads the key dialog/shop/item/pack1/description, and the key
			// itself is shown when no text exists.
			_descriptionText.text = _localization.instance.localizedOrKey(string.Format(PackLocalePath, itemId, "description"));
			_rewards.setRewards(BonusesHelper.addBonuses(items));
			// Rewards are always set, but the panel is hidden when RecompenseHelperInfo reports
			// the items empty.
			_rewards.gameObject.SetActive(!RecompenseHelperInfo.getInfo(items).isEmpty);
		}
	}
}
