/*
 * Sets up a gear booster card from its library entry: a booster with client.imitate shows that
 * name's picture from the Shop bundle instead of its product_id, and the tier text is the
 * localized template (or its key when missing) with available_item_tiers placed into {0}.
 */
using Data;
using GameGUI;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Сундук со снаряжением в магазине: картинка сундука и уровень (тир) предметов в нём
	/// </summary>
	public partial class GearBooster : MonoBehaviour
	{
		private const string TierLocalePath = "dialog/shop/item/gear_booster/tier";

		[SerializeField] private Image _image;
		[SerializeField] private TextMeshProUGUI _tierText;

		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		public void init(Booster booster)
		{
			var boosterName = string.IsNullOrEmpty(booster.client.imitate) ? booster.product_id : booster.client.imitate;
			_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", boosterName);
			_tierText.text = string.Format(_localization.instance.localizedOrKey(TierLocalePath), booster.client.available_item_tiers);
		}
	}
}
