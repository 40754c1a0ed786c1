/*
 * Builds the shop's category menu. When enabled, it places a card for each special store entry,
 * then one ShopCategory tile for each ProductCategory value except five excluded ones; when
 * disabled, it destroys them all. Each tile opens its own store section. The ship tile can be
 * locked by a global flag, and the cash-back tile is kept in _cashBackItem and refreshed by
 * initCashBackCategory on show, on quest changes and after a claim. A click on a special item is
 * reported through StoreHelper.shopStat and then handed to the onBuyClick subscriber.
 */
using Core;

using Data.GameObjects;

using Game.Auxiliary;
using Game.Inventory;
using Game.Quest;
using Game.Requirements;

using GameGUI;
using GameGUI.Notification;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace Game.Store
{
  public class ShopCategoriesWindow : BulkyWindow, Interfaces.GameGUI.IGUISpecialized
  {
    const string LocalePath = "dialog/shop_categories/category";

    [SerializeField] private ShopCategory _shopCategoryPrefab = null;
    [SerializeField] private SpecialShopItem _shopItemPrefab = null;
    [SerializeField] private GameObject _currency = null;

    /// <summary>
    /// Set only by addCategory for the cash_back category, and null until then, which
    /// initCashBackCategory checks before doing anything.
    /// </summary>
    private ShopCategory _cashBackItem;
    /// <summary>
    /// Time.time recorded in show(); buyItem subtracts it to report how long the window had been
    /// open at the click.
    /// </summary>
    private float _openTime;

    /// <summary>
    /// Invoked by buyItem with the product wrapper, the clicked item and a null callback.
    /// </summary>
    public Action<ProductWrapper, ShopIItem, Action> onBuyClick;

    Interfaces.GameGUI.IGUISpecialized _iguiSpecializedImplementation;

    readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
    readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
    readonly LazyInjection<IQuestsModel> _questModel = new LazyInjection<IQuestsModel>();
    readonly LazyInjection<IQuestLibrary> _questLibrary = new LazyInjection<IQuestLibrary>();
    readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

    /// <summary>
    /// Every tile and special item created in OnEnable goes here so OnDisable can destroy them, and
    /// the next enable builds a fresh set.
    /// </summary>
    List<GameObject> _existCategory = new List<GameObject>();

    protected override void Awake()
    {
      base.Awake();
      // Quest changes can move the cash-back status, so the tile is refreshed whenever they
      // happen; OnDestroy removes this subscription.
      _questModel.instance.onQuestsChanged += initCashBackCategory;
      // The prefab stays in the layout as a hidden template, and its parent is the container for
      // both the duplicated tiles and the special items.
      _shopCategoryPrefab.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
      StoreScreenModel screenModel = IoCHelper.instantiate<StoreScreenModel>();
      List<StoreEntry> specials = screenModel.getSpecialSubCategory();
      foreach (StoreEntry item in specials)
      {
        addShopItem(item);
        // Because this runs inside the loop, the currency display turns on only when at least one
        // special entry exists.
        _currency.gameObject.SetActive(true);
      }

      // Tiles follow enum declaration order; clan, auto_battle, tech_points, subscription and
      // avatars get no tile here.
      foreach (ProductCategory category in Enum.GetValues(typeof(ProductCategory)))
      {
        if (category != ProductCategory.clan && category != ProductCategory.auto_battle
          && category != ProductCategory.tech_points && category != ProductCategory.subscription && category != ProductCategory.avatars)
        {
          addCategory(category);
        }
      }
    }

    private void OnDisable()
    {
      foreach (var item in _existCategory)
      {
        Destroy(item);
      }
    }

    protected override void OnDestroy()
    {
      _questModel.instance.onQuestsChanged -= initCashBackCategory;
      base.OnDestroy();
    }

    private void addCategory(ProductCategory category)
    {
      // The enum name serves as the tile's GameObject name, its localization key, its background
      // sprite name under Sprites/Shop/ and its bundled effect name.
      string name = category.ToString();
      ShopCategory item = GUIUtils.dupe(_shopCategoryPrefab);
      _existCategory.Add(item.gameObject);
      item.show(name, _localization.instance.localizedOrKey(LocalePath, "title", name),
        _localization.instance.localizedOrKey(LocalePath, "description", name), _resourceManager.instance.getResource<Sprite>("Sprites/Shop/" + name));
      // The delegate captures this call's category, so each tile opens its own store section.
      item.onOpenButton += delegate
      {
        StoreHelper.showStore(category);
      };
      if (category == ProductCategory.ship)
      {
        // When the tech-tree lock flag is set, the ship tile is locked and its text shows the
        // level taken from that flag's requirements.
        bool lockState = GOPlayerExtension.getGlobalFlag(_playerState.instance.state, GlobalFlags.tech_tree_lock);
        if (lockState)
        {
          int lockLevel = RequirementsHelper.level(_questLibrary.instance.requirements(GlobalFlags.tech_tree_lock));
          item.lockMe("unavailable", LockReason.Requirement);
          item.updateLockText("tech_tree_lock", new object[] { lockLevel });
        }
      }
      if (category == ProductCategory.cash_back)
      {
        // Stored before initCashBackCategory runs so the refresh finds the tile.
        _cashBackItem = item;
        initCashBackCategory();
        NotificationUtils.notifyMeAbout(item.gameObject, NotificationType.ShopCashBack);
      }
      if (category == ProductCategory.unique)
      {
        NotificationUtils.notifyMeAbout(item.gameObject, NotificationType.ShopFreeBooster);
      }
      if (category == ProductCategory.premium)
      {
        NotificationUtils.notifyMeAbout(item.gameObject, NotificationType.ShopSubscription);
      }
      GUIUtils.applyBundledEffect(_resourceManager.instance, item.transform, "Shop/Effects", name);
    }

    private void addShopItem(StoreEntry storeData)
    {
      // Special items are placed under the category prefab's parent, in the same container as the
      // tiles.
      SpecialShopItem shopItem = Instantiate(_shopItemPrefab, _shopCategoryPrefab.transform.parent).GetComponent<SpecialShopItem>();
      shopItem.Init(storeData);
      shopItem.SetEnvironment(null, buyItem);
      _existCategory.Add(shopItem.gameObject);
    }

    private void buyItem(ShopIItem itemGO)
    {
      string action = "buy_click";
      string productId = itemGO.Data.itemId;
      bool fromRestore = false;
      string apprAction = itemGO.Data.category.ToString();
      // Seconds between show() and this click; for example, opened at 12.0 and clicked at 15.5
      // gives 3.5.
      float? timeSinceOpen = Time.time - _openTime;
      StoreHelper.shopStat(action, productId, fromRestore, apprAction, null, timeSinceOpen, itemGO.Data.isRealBuy);

      onBuyClick?.Invoke(itemGO.Data.wrapper, itemGO, null);
    }

    private void onCashBackClaim()
    {
      // Once the cash is granted, the reward animation starts at the tile's claim button and the
      // tile is refreshed to its new status.
      StoreHelper.claimCash((RecompenseHelper recompense) =>
      {
        RewardBlender.load().showUI(_cashBackItem.claimTransform.position, recompense);
        initCashBackCategory();
      });
    }

    private void initCashBackCategory()
    {
      // Show and quest events can call this before the cash-back tile exists; until addCategory
      // creates it, nothing happens.
      if (_cashBackItem != null)
      {
        StoreScreenModel screenModel = IoCHelper.instantiate<StoreScreenModel>();

        ShopCategoryStatus state = screenModel.getCashBackStatus();
        RecompenseHelper reward = screenModel.getCashBack();
        // Switches the tile's buttons to the reported status first; the cases below then fill in
        // rewards, timers or lock text.
        _cashBackItem.initCategoryState(state);
        switch (state)
        {
          case ShopCategoryStatus.Available:
            // An Available status with no reward to claim is presented as Locked.
            if (reward != null)
            {
              _cashBackItem.setAdditiveReward(reward, screenModel.isPremBuffActive());
              // Removing before adding keeps exactly one claim handler no matter how many times
              // this refresh runs.
              _cashBackItem.onClaimClick -= onCashBackClaim;
              _cashBackItem.onClaimClick += onCashBackClaim;
            }
            else
            {
              _cashBackItem.initCategoryState(ShopCategoryStatus.Locked);
            }
            break;

          case ShopCategoryStatus.Cooldown:
            Data.GameObjects.GOPlayerCooldownQuest CaschBackQuest = screenModel.getCahBackCooldownDuration();
            long timerEnding = 0;
            long duration = 0;

            if (CaschBackQuest != null)
            {
              if (reward != null)
              {
                _cashBackItem.setAdditiveReward(reward, screenModel.isPremBuffActive());
              }
              else
              {
                // With no pending reward, an empty RecompenseHelper is shown, and setCooldownData
                // is told the reward is empty.
                _cashBackItem.setAdditiveReward(new RecompenseHelper(), screenModel.isPremBuffActive());
              }

              // The timer ends at cooldown_at plus cooldown_duration, passed through
              // StoreHelper.getTimer; for example, 1000 plus 3600 hands 4600 to getTimer.
              timerEnding = StoreHelper.getTimer(CaschBackQuest.cooldown_at + CaschBackQuest.cooldown_duration);
              duration = CaschBackQuest.cooldown_duration;

              _cashBackItem.setCooldownData(timerEnding, duration, reward == null);

            }
            break;

          case ShopCategoryStatus.Locked:
            _cashBackItem.lockMe("unavailable", LockReason.Requirement);
            _cashBackItem.updateLockText("stash_lock");
            break;

          case ShopCategoryStatus.BuffActive:
            _cashBackItem.setAdditiveReward(new RecompenseHelper(), screenModel.isPremBuffActive());
            break;
        }
      }
    }

    public override void show()
    {
      base.show();

      // Starts the clock that buyItem reports against, and refreshes cash-back status every time
      // the window is shown.
      _openTime = Time.time;
      initCashBackCategory();
    }
  }
}
