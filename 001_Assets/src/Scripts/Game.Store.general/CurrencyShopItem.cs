/*
 * Displays a store card for currency packs and subscriptions. generateItem first resets the card
 * to the plain purchase layout and fills rewards, name and image. It then recolors one-time offers
 * and, for subscriptions, switches between claimable, active and inactive layouts with preview
 * rewards and timers. Clicks are forwarded to base-class callbacks: the claim button to
 * _onClaimButtonClick, and the subscription window's buy and restore to _onClickedCheckSuccess and
 * _onRestore.
 */
using GameGUI;
using TMPro;

using Core;
using Data;

using Game.Auxiliary;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;




namespace Game.Store
{
  public class CurrencyShopItem : ShopIItem
  {
    const string Shop_Locale_Path = "dialog/shop/item/{0}/{1}";

    [SerializeField] private Image _frame = null;
    [SerializeField] private GameObject _subscriptionPanel = null;
    [SerializeField] private GameObject _subscriptionDescription = null;
    [SerializeField] private TextMeshProUGUI _subscriptionReady = null;
    [SerializeField] private Button _debugCancelButton = null;

    public Button cooldownButton;
    public Button subscriptionInfoButton;
    public TimerRound _timer;

    protected override void Start()
    {
      base.Start();

      // Opens the subscription window with this card's subscription id, formatted price and
      // _showRestore flag, routing its buy and restore events back to this card.
      subscriptionInfoButton.onClick.AddListener(() =>
      {
        string _price = Data.wrapper.product.formatedPrice;
        SubscriptionWindow subscriptionWindow = guiManager.instance.loadWindow<SubscriptionWindow>();
        subscriptionWindow.onBuyClick += onOKSubscribeMessage;
        subscriptionWindow.onRestoreClick += onRestoreSubscribeMessage;
        subscriptionWindow.show(Data.wrapper.subscription.id, _price, _showRestore);
      });

      claimButton.onClick.AddListener(() =>
      {
        if (_onClaimButtonClick != null)
        {
          _onClaimButtonClick(this);
        }
      });
    }

    public override void generateItem(StoreEntry data)
    {
      // Starts from the plain purchasable layout, with the buy button visible and every
      // subscription control hidden; only the subscription branch turns them back on.
      claimButton.gameObject.SetActive(false);
      _subscriptionPanel.gameObject.SetActive(false);
      buyButton.transform.parent.gameObject.SetActive(true);
      subscriptionInfoButton.gameObject.SetActive(false);
      cooldownButton.gameObject.SetActive(false);
      _subscriptionDescription.gameObject.SetActive(false);
      _debugCancelButton.gameObject.SetActive(false);

      // With no pack there are no rewards; a subscription uses its product rewards, any other
      // product its pack items.
      RecompenseHelper rewards = Data.wrapper.pack == null ? null : Data.wrapper.isSubscription ? Data.wrapper.subscription.subscriptionProduct.rewards : Data.wrapper.pack.items;

      setRewards(BonusesHelper.addBonuses(rewards));

      // The name key is built from the item id; for example, itemId gold_1 gives
      // dialog/shop/item/gold_1/name.
      string path = string.Format(Shop_Locale_Path, data.itemId, "name");
      _nameText.text = _localization.instance.localizedOrKey(path);

      // An empty client.img_id falls back to the item id for the sprite name in the Shop bundle.
      _image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop",
        string.IsNullOrEmpty(data.wrapper.client.img_id) ?
           data.itemId : data.wrapper.client.img_id);

      if (data.wrapper.oneTime)
      {
        _background.color = GUIConstant.settings.miscellaniosColors.windowContentOneTimeBackColor;
        _backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentOneTimeGlowColor;
        _headerBack.color = GUIConstant.HeadersColors[3];
      }
      // This runs after the one-time colors, so a one-time subscription ends up with subscription
      // colors.
      if (data.wrapper.isSubscription)
      {
        _subscriptionDescription.gameObject.SetActive(true);
        _background.color = GUIConstant.settings.miscellaniosColors.subscriptionBackColor;
        _backgroundGlow.color = GUIConstant.settings.miscellaniosColors.subscriptionGlowColor;
        // The header and frame take the action color when claimable and the info color when
        // active; otherwise the header uses the subscription header color and the frame white.
        _headerBack.color = Data.wrapper.subscription.isClaimable ? GUIConstant.ColorAction : Data.wrapper.subscription.isActive ? GUIConstant.ColorInfo : GUIConstant.settings.miscellaniosColors.subscriptionHeaderColor;
        _frame.color = Data.wrapper.subscription.isClaimable ? GUIConstant.ColorAction : Data.wrapper.subscription.isActive ? GUIConstant.ColorInfo : Color.white;

        RewardPanel _previewReward = _subscriptionPanel.GetComponentInChildren<RewardPanel>();
        if (data.wrapper.subscription.isClaimable)
        {
          _subscriptionPanel.SetActive(true);
          _subscriptionReady.text = GetComponent<GUILocalized>().localized("ready", _subscriptionReady);
          _previewReward.setRewards(BonusesHelper.addBonuses(data.wrapper.subscription.subscription.rewards));
        }
        else if (!data.wrapper.subscription.isActive)
        {
          _subscriptionPanel.SetActive(true);
          _subscriptionReady.text = GetComponent<GUILocalized>().localized(string.Format("{0}_not_active", data.wrapper.subscription.id), _subscriptionReady);
          // The inactive preview carries premium only: bonuses are applied first, then the amount
          // is multiplied by the period. For example, 50 premium after bonuses with a period of 30
          // shows 1500.
          RecompenseHelper subsriptionPreviewReward = new RecompenseHelper { premium = data.wrapper.subscription.subscriptionProduct.rewards.premium };
          subsriptionPreviewReward = BonusesHelper.addBonuses(subsriptionPreviewReward);
          subsriptionPreviewReward.premium *= data.wrapper.subscription.subscriptionProduct.period;

          _previewReward.setRewards(subsriptionPreviewReward);
        }
        // For a subscription, exactly one of these shows: info when neither active nor claimable,
        // claim when claimable, and cooldown when active but not claimable. The buy button is
        // always hidden.
        subscriptionInfoButton.gameObject.SetActive(!data.wrapper.subscription.isActive && !data.wrapper.subscription.isClaimable);
        buyButton.transform.parent.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(data.wrapper.subscription.isClaimable);
        cooldownButton.gameObject.SetActive(data.wrapper.subscription.isActive && !data.wrapper.subscription.isClaimable);

        if (data.wrapper.subscription.isActive)
        {
          setTimerData(data.wrapper.subscription.subscription.expired_at, _localization.instance.localizedOrKey("dialog/shop/item/subscription/timer"), _localization.instance.localizedOrKey("dialog/shop/item/subscription/renewal_waiting"), showDays: true);
          if (!data.wrapper.subscription.isClaimable)
          {
            // nextAccure is shifted by the difference between the server and client offsets, and
            // the cooldown spans 86400 seconds, one day.
            setCooldownData(data.wrapper.subscription.subscription.nextAccure + (_serverTime.instance.serverOffset - _serverTime.instance.clientOffset), 86400);
          }
        }
        else
        {
          // An inactive subscription removes its timer text from the shared timer service and
          // hides it.
          _guiTimer.instance.tryRemoveTimer(_timerText);
          _timerText.gameObject.SetActive(false);
        }
      }
    }

    private void setCooldownData(long end, long duration)
    {
      // A non-positive end hides the cooldown button and the timer instead.
      if (end > 0)
      {
        _timer.showEnding(end, duration);
        cooldownButton.gameObject.SetActive(true);
        // Clearing first leaves a single tooltip handler however often the cooldown is set.
        cooldownButton.onClick.RemoveAllListeners();
        cooldownButton.onClick.AddListener(() => { _timer.showTooltip(); });
      }
      else
      {
        cooldownButton.gameObject.SetActive(false);
        _timer.hide();
      }
    }

    void onOKSubscribeMessage()
    {
      if (_onClickedCheckSuccess != null)
      {
        _onClickedCheckSuccess(this);
      }
    }

    void onRestoreSubscribeMessage()
    {
      if (_onRestore != null)
      {
        _onRestore(this);
      }
    }
  }
}
