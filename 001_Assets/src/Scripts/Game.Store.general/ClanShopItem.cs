/*
 * Fills a clan-shop product card for one of two kinds of clan product. A hero-experience product
 * shows the hero's portrait, a rarity backdrop and the experience amount. An inventory product
 * shows a gear booster with a localized name and description. The clan colors are applied first in
 * every case, so a product of neither kind gets only those colors. Each branch switches off the
 * other branch's widgets.
 */
using UnityEngine;

using TMPro;

using GameGUI;

using Data;
using Data.GameObjects;

using Game.Store;
using Game.Inventory;
using Game.Auxiliary;

using GameGUI.Widgets;

using Core;

using UnityEngine.UI;
using System.Collections.Generic;

namespace Game.Store
{
  public class ClanShopItem : ShopIItem
  {
    [SerializeField] TextMeshProUGUI _descriptionText = null;
    [SerializeField] HeroPortraitExtension _heroPortrait = null;
    [SerializeField] GearBooster _gearBooster = null;
    [SerializeField] GameObject _heroExpObj = null;
    [SerializeField] TextMeshProUGUI _heroExpText = null;
    [SerializeField] Image _rarityImage = null;
    [SerializeField] GameObject _descriptionContainer = null;
    /// <summary>
    /// Created on the first hero-experience product and reused afterwards; the inventory branch
    /// hides it only if it already exists.
    /// </summary>
    HeroPortraitExperience _portraitExperiencePrefab;

    LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
    LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
    LazyInjection<ISimpleLibrary<Booster>> _boosterLibrary = new LazyInjection<ISimpleLibrary<Booster>>();

    public override void generateItem(StoreEntry data)
    {
      _background.color = GUIConstant.settings.miscellaniosColors.clanShopBackColor;
      _backgroundGlow.color = GUIConstant.settings.miscellaniosColors.clanShopGlowColor;
      _headerBack.color = GUIConstant.HeadersColors[0];
      if (RecompenseHelperInfo.getInfo(data.wrapper.clanProduct.item).hasHeroExperience)
      {
        _rarityImage.gameObject.SetActive(true);
        _descriptionContainer.SetActive(false);
        _heroExpObj.gameObject.SetActive(true);
        _gearBooster.gameObject.SetActive(false);
        if (_portraitExperiencePrefab == null)
        {
          _portraitExperiencePrefab = GUIUtils.dupe<HeroPortraitExperience>(HeroPortraitExperience.prefab());
        }
        string heroId = string.Empty;
        int addExp = 0;
        // Only the first hero_exp entry is used, since the loop breaks after it; with an empty
        // dictionary, heroId stays empty and addExp stays 0.
        foreach (KeyValuePair<string, int> heroAddExp in data.wrapper.clanProduct.item.hero_exp)
        {
          heroId = heroAddExp.Key;
          addExp = heroAddExp.Value;
          break;
        }
        _heroPortrait.gameObject.SetActive(true);
        PlayerHero playerHero;
        // An owned hero is shown with its current state; otherwise a new PlayerHero is built
        // through the hero factory with zero arguments, so the portrait and rarity can still be
        // drawn.
        if (_playerState.instance.state.heroes.by_id.ContainsKey(heroId))
        {
          playerHero = _playerState.instance.state.heroes.by_id[heroId];
        }
        else
        {
          playerHero = new PlayerHero();
          playerHero.id = heroId;
          playerHero.goHero = _goHeroFactory.instance.getHero(heroId, 0, 0, 0, null, null, null);
        }
        _heroPortrait.Init(playerHero);
        // The lowercased Rarity name picks the sprite from the ShopRarityBack bundle.
        _rarityImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "ShopRarityBack", playerHero.goHero.Rarity.ToString().ToLower());
        // Heroes in on_duty, recovery, serve or in_love status get their portrait colorized with
        // white at full strength.
        if (playerHero.status == GOHeroStatus.on_duty || playerHero.status == GOHeroStatus.recovery || playerHero.status == GOHeroStatus.serve || playerHero.status == GOHeroStatus.in_love)
        {
          _heroPortrait.heroPortrait.colorize(Color.white, 1f);
        }
        _nameText.text = _localization.instance.localizedOrKey(LocPath.Hero.Name(playerHero.id));
        _heroExpText.text = addExp.ToString();
        _descriptionContainer.SetActive(false);
        _gearBooster.gameObject.SetActive(false);
      }
      else if (RecompenseHelperInfo.getInfo(data.wrapper.clanProduct.item).hasInventory)
      {
        if (_portraitExperiencePrefab != null)
        {
          _portraitExperiencePrefab.gameObject.SetActive(false);
        }
        string productId = string.Empty;
        // The loop has no break, so with several inventory entries the last one enumerated is
        // used.
        foreach (KeyValuePair<string, int> item in data.wrapper.clanProduct.item.inventory)
        {
          productId = item.Key;
        }
        Booster boosterData = _boosterLibrary.instance.itemById(productId);
        // A non-empty client.imitate replaces product_id as the key for the booster's localized
        // name and description.
        string productName = string.IsNullOrEmpty(boosterData.client.imitate) ? boosterData.product_id : boosterData.client.imitate;
        _gearBooster.init(boosterData);
        _gearBooster.gameObject.SetActive(true);
        _nameText.text = _localization.instance.localizedOrKey(LocPath.Item.Name(ItemType.booster, productName));
        _descriptionText.text = _localization.instance.localizedOrKey(LocPath.Item.Description(ItemType.booster, productName));

        _descriptionContainer.SetActive(true);
        _heroPortrait.gameObject.SetActive(false);
        _rarityImage.gameObject.SetActive(false);
        _heroExpObj.gameObject.SetActive(false);
      }
    }
  }
}
