/*
 * Fills a store card for ship and tech-point products. A ship shows its tech-tree buffs in the
 * subcategory panel, while a tech-point pack shows an image and its pack rewards; either way the
 * name key is built as dialog/shop/item/{itemId}/name. For any other category the path stays empty
 * and no panel is touched.
 */
using Core;

using Data;
using Data.Settings;
using Game.Auxiliary;
using Game.TechTree;

using GameGUI;
using GameGUI.Widgets;

using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Game.Store
{
  public class ShipShopItem : ShopIItem
  {
    const string Shop_Locale_Path = "dialog/shop/item/{0}/{1}";

    [SerializeField] ShipSubCategoryInfo _shipSubCategory = null;
    [SerializeField] GameObject _descriptionGO = null;

    LazyInjection<ITechTreeModel> _techTreeModel = new LazyInjection<ITechTreeModel>();

    List<ShipBuffItem> _buffs = new List<ShipBuffItem>();

    public override void generateItem(StoreEntry data)
    {
      string path = string.Empty;
      if (data.category == ProductCategory.ship)
      {
        path = string.Format(Shop_Locale_Path, data.itemId, "name");
        // The buffs come from the tech-tree ship whose id matches the store item id.
        Dictionary<string, Game.TechTree.TechTreeBuff> buffs = _techTreeModel.instance.getShipById(data.itemId).buffs;
        _shipSubCategory.init(buffs, data.itemId);
        _shipSubCategory.gameObject.SetActive(true);
        _descriptionGO.gameObject.SetActive(false);
      }
      else if (data.category == ProductCategory.tech_points)
      {
        path = string.Format(Shop_Locale_Path, data.itemId, "name");
        _image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", string.IsNullOrEmpty(data.wrapper.client.img_id) ? data.itemId : data.wrapper.client.img_id);
        // Uses the same reward choice as currency cards: none without a pack, subscription rewards
        // for subscriptions, and pack items otherwise.
        RecompenseHelper reward = Data.wrapper.pack == null ? null : Data.wrapper.isSubscription ? Data.wrapper.subscription.subscriptionProduct.rewards : Data.wrapper.pack.items;

        _descriptionGO.gameObject.SetActive(true);
        setRewards(BonusesHelper.addBonuses(reward));
        _shipSubCategory.gameObject.SetActive(false);
      }
      _nameText.text = _localization.instance.localizedOrKey(path);
    }
  }
}
