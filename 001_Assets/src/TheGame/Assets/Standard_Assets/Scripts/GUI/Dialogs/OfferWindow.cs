/*
 * Shows a purchasable offer dialog: tinted backgrounds, localized titles, discount splashes, the
 * offer picture, a countdown, the price button and the reward panels. show fills everything from
 * the offer and item data. It then locks the buy button with an unavailable label if neither a
 * price nor a requirement is set. Splash widgets created in show are kept in a list so close can
 * clear them. Subclasses can change the default splash look, the reward layout and
 * closeOnPurchase.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using GameGUI.Other;
using GameGUI.Widgets;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI
{
  public class OfferWindow : GUIDialog, ILockableView
  {
    [SerializeField] private Image              _contentBack;
    [SerializeField] private Image              _contentGlow;
    [SerializeField] private Image              _backImage; 
    [SerializeField] private Image              _itemImage;
    [SerializeField] private GameObject         _splashGo;
    [SerializeField] protected Text             _mainTitle;
    [SerializeField] private TextMeshProUGUI    _title;
    [SerializeField] private Text               _duration;
    [SerializeField] protected RewardPanel      _primaryInventory;
    [SerializeField] private RewardPanel        _inventory;
    [SerializeField] private PayElement         _buyButton;

    protected readonly LazyInjection<IGUITimer>            _guiTimer      = new LazyInjection<IGUITimer>();
    protected readonly LazyInjection<ILocalization>        _localization  = new LazyInjection<ILocalization>();
    protected readonly LazyInjection<IResourceManager>     _resourceManager = new LazyInjection<IResourceManager>();

    List<OfferSplash>                            _splashOffer = new List<OfferSplash>();
    /// <summary>
    /// Used for both entries of the default splash anchor.
    /// </summary>
    const int                                    BoosterCenterCorrection = -40;

    public const string OneItemTitle = "dialog/offer_window/title";

    public virtual bool closeOnPurchase => false;

    public bool isLocked { get; private set; }

    public PayElement           buyButton => _buyButton;

    protected virtual SplashColorSet defaultSplashColor => SplashColorSet.Action;
    protected virtual string defaultSplashText => "<size=+20>{0}%\n<size=-10>OFF!";
    protected virtual List<float> defaultSplashAnchor => new List<float> { BoosterCenterCorrection, BoosterCenterCorrection};

    public LockableContainer locker { get; private set; }

    protected override void Awake ()
    {
      base.Awake ();
      if (_contentBack != null)
      {
        _contentBack.color = GUIConstant.settings.miscellaniosColors.offerContentBackColor;
      }
      if (_contentGlow != null)
      {
        _contentGlow.color = GUIUtils.hexToColor("00C1FFFF");
      }
      if (_backImage != null && _backImage.material != Canvas.GetDefaultCanvasMaterial())
      {
        // Copies the material before channelize, so the tint changes only this window's background
        // and not the shared material asset.
        _backImage.material = Instantiate(_backImage.material);
        GUIUtils.channelize(_backImage, 2);
        _backImage.color = GUIUtils.hexToColor ("00ADDB28");
      }
    }

    public virtual void show (bool isModal, OfferData offerData, OfferItemData offerItemData, PlayerHero referenceHero = null)
    {
      base.show (isModal);

      if (_mainTitle != null)
      {
        _mainTitle.text = _localization.instance.localizedOrKey(OneItemTitle);
      }

      if (_title != null)
      {
        _title.text = _localization.instance.localizedOrKey(offerData.client.title_loc);
      }

      if (_splashGo != null)
      {
        // Offers without splashes get one default discount badge, written back into the offer data
        // so later shows reuse it. For example, a discount_rate of 30 gives
        // "<size=+20>30%\n<size=-10>OFF!".
        if (offerData.client.splashes == null || offerData.client.splashes.Count == 0)
        {
          var splashData = new SplashData
          {
            color = defaultSplashColor,
            anchor = defaultSplashAnchor,
            image = "discount",
            scale = 1f,
            text = string.Format(defaultSplashText, offerData.client.discount_rate)
          };
          offerData.client.splashes = new List<SplashData>{splashData};
        }

        foreach (var splash in  offerData.client.splashes)
        {
          // Each splash is a separate widget under _splashGo, recorded so close can clear it.
          var objSplash = guiLoader.instance.loadWidget<OfferSplash>(_splashGo.transform);
          _splashOffer.Add(objSplash);
          objSplash.init(splash);
        }
      }

      if (_itemImage != null)
      {
        _itemImage.sprite = GUIUtils.getBundledSprite (_resourceManager.instance, "Offers", offerData.client.picture);
        GUIUtils.applyBundledEffect(_resourceManager.instance, _itemImage.transform, "Offers/Effects", offerData.client.picture);
      }

      if (_duration != null)
      {
        _duration.color = GUIConstant.ColorAttention;
        // The countdown runs until ends_at and then closes the dialog.
        _guiTimer.instance.createUpdateTimer (GUITimerSettings.fromStop(_duration, offerData.ends_at).apply(Common.TimeFormatter.formatTimeLong, () => close(true, true)));
      }

      // Without a before-discount price, the button shows a single price. Otherwise it shows the
      // discounted price alongside the old one.
      if (string.IsNullOrEmpty(offerItemData.beforeDiscountFormatedPrice))
      {
        _buyButton.requiredMoney = offerItemData.formatedPrice;
      }
      else
      {
        _buyButton.setDiscountPrice(offerItemData.formatedPrice, offerItemData.beforeDiscountFormatedPrice); 
      }

      // statAction runs on every click, while purchaseAction is stored in onClickedCheckSuccess
      // for the button to call.
      _buyButton.button.onClick.AddListener(offerItemData.statAction);
      _buyButton.onClickedCheckSuccess = offerItemData.purchaseAction;

      var rewards = BonusesHelper.addBonuses(offerData.rewards, true);

      showRewards(rewards);

      // Locking happens after the rewards are shown, so an unavailable offer still lists its
      // contents.
      if (string.IsNullOrEmpty(buyButton.requiredMoney) && buyButton.required == null)
      {
        lockMe(_localization.instance.localizedOrKey("dialog/general/button/unavailable"), LockReason.Error);
      }
      else
      {
        unlockMe();
      }
    }

    protected virtual void  showRewards(RecompenseHelper rewards)
    {
      if (_inventory != null)
      {
        // With a second panel, the primary panel shows rewards without loot in the large style and
        // the second panel shows the full set in the small style. Otherwise the primary panel
        // shows everything in the large style.
        _primaryInventory.setRewardsWithoutLoot(rewards, item =>
        {
          GUIUtils.setParametersRewardItemsOffer(item, new RewardCustomParams { bigPremPack = true, useImageScale = true});
        });
        _inventory.setRewards(rewards, item =>
        {
          GUIUtils.setParametersRewardItemsOffer(item, new RewardCustomParams { bigPremPack = false, useImageScale = false});
        });
      } 
      else
      {
        _primaryInventory.setRewards (rewards, item =>
        {
          GUIUtils.setParametersRewardItemsOffer(item, new RewardCustomParams { bigPremPack = true, useImageScale = true});
        });
      }
    }

    public override void  close ()
    {
      if (_splashOffer.Any())
      {
        foreach (var splash in _splashOffer)
        {
          splash.clear();
        }
      }
      base.close ();
    }

    public void lockMe(string lockedText, LockReason reason)
    {
      // The locker is created once and reused, so repeated locks only re-initialise it around the
      // buy button.
      locker = locker ?? new LockableContainer();
      locker.init(null, new[] { buyButton.gameObject });
      locker.lockMe(this, buyButton.transform.parent, lockedText, null, reason);
      // isLocked mirrors the most recent lockMe or unlockMe call.
      isLocked = true;
    }

    public void unlockMe()
    {
      locker.unlockNotNull();
      isLocked = false;
    }
  }   
}
