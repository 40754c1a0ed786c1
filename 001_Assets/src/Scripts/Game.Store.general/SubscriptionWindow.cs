/*
 * Dialog that shows one subscription's localized title and description, its price and an optional
 * restore button. Texts are looked up under dialog/shop/subscription/{id}/title and /description,
 * and a missing text falls back to the key itself. Each button raises its event and then closes
 * the dialog.
 */
using System;
using Data;
using GameGUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Окно подписки: что даёт подписка, её цена, кнопки "подписаться" и "восстановить покупки"
	/// </summary>
	public class SubscriptionWindow : GUIDialog
	{
		/// <summary>
		/// For the id "vip", the title key becomes "dialog/shop/subscription/vip/title".
		/// </summary>
		private const string LocalePath = "dialog/shop/subscription/{0}/{1}";

		[SerializeField] private TextMeshProUGUI _titleText = null;
		[SerializeField] private TextMeshProUGUI _descriptionText = null;
		[SerializeField] private TextMeshProUGUI _priceText = null;
		[SerializeField] private Button _buyButton = null;
		[SerializeField] private Button _restoreButton = null;

		public event Action onBuyClick;
		public event Action onRestoreClick;

		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		protected override void Awake()
		{
			base.Awake();
			_buyButton.onClick.AddListener(() =>
			{
				if (onBuyClick != null)
				{
					onBuyClick();
				}
				// The dialog closes after the handler runs, whether or not anyone subscribed.
				close();
			});
			_restoreButton.onClick.AddListener(() =>
			{
				if (onRestoreClick != null)
				{
					onRestoreClick();
				}
				close();
			});
		}

		public void show(string subscriptionId, string price, bool showRestore)
		{
			_titleText.text = _localization.instance.localizedOrKey(string.Format(LocalePath, subscriptionId, "title"));
			_descriptionText.text = _localization.instance.localizedOrKey(string.Format(LocalePath, subscriptionId, "description"));
			_priceText.text = price;
			_restoreButton.gameObject.SetActive(showRestore);
			// The fields are filled before the base show, so the dialog appears with its final
			// texts.
			show();
		}
	}
}
