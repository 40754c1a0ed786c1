/*
 * Shows one purchasable option of a hero offer pack. It reads the offered hero and its experience
 * amount from the option's level_up rewards, builds a "before" PlayerHero and an "after"
 * PlayerHero, and fills the portrait, blurred hero art, texts, splashes and buy button from them.
 * Init must run after instantiation, and it stores its arguments so that OnHeroUpdated can call
 * Clear and then Init again when the collection model reports a change to this hero. Clear
 * unsubscribes from that model and destroys the blurred sprite and texture that Init creates;
 * OnDestroy calls it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Data;
using Common;
using System;
using Data.GameObjects;
using Game;
using GameGUI;
using static Game.SceneObjects;

public class OfferPackItem: GameGUI.GUIView
{
    [SerializeField]
    Image _background;
    [SerializeField]
    Image _heroImage;
    [SerializeField]
    Image _frameImage;
    [SerializeField]
    GameObject _tapeImage;
    [SerializeField]
    Image _glowImage;
    [SerializeField]
    Image _rarityImage;
    [SerializeField]
    HeroPortraitExtension _heroPortrait;
    [SerializeField]
    Text _heroNameText;
    [SerializeField]
    GameObject _splashGo;

    [SerializeField]
    Text _upgradeText;
    [SerializeField]
    Text _expText;
    [SerializeField]
    Text _levelText;

    [SerializeField]
    GameGUI.PayElement _buyButton;

    [SerializeField]
    GameObject _activeLayout;
    [SerializeField]
    Image _gotIt;

    [SerializeField]
    GameGUI.ColorsMap _colorsMap;
    [SerializeField]
    GameGUI.SpritesMap _spritesMap;
    /// <summary>
    /// Position of this item in the pack. It picks the "background_" + index sprite, turns on the
    /// glow and top frame colour at 0, and picks the red, smaller discount splash at 1.
    /// </summary>
    int _index;
    OptionState _option;
    OptionStateClient _clientOption;
    GameGUI.OfferItemData _offerItemData;

    readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
    readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
    readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
    readonly LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
    readonly LazyInjection<IHeroesLibrary> _heroesLibrary = new LazyInjection<IHeroesLibrary>();

    [Serializable]
    public class HeroOffset
    {
        public string heroId;
        public int xOffset;
    }
    /// <summary>
    /// Per-hero x positions for the hero image; a hero with no entry keeps the image's current
    /// anchored x.
    /// </summary>
    public List<HeroOffset> _heroOffsets = new List<HeroOffset>();
    /// <summary>
    /// Created on the first updateSplashes call, so later Init calls reuse these widgets instead of
    /// loading new ones.
    /// </summary>
    List<GameGUI.Widgets.OfferSplash> _splashOffer;

    /// <summary>
    /// Blurred copies made at runtime in Init whenever hero art exists; Clear destroys them.
    /// </summary>
    Texture2D _bluredTexture;
    Sprite _bluredSprite;

    string _heroName;
    public void Init(int index, OptionState option, OptionStateClient clientOption, GameGUI.OfferItemData offerItemData)
    {
        _index = index;
        _option = option;
        _clientOption = clientOption;
        _offerItemData = offerItemData;

        var recompense = option.rewards;
        // The hero id is the key of the first level_up entry, and that entry's value is read below
        // as the experience the option grants.
        _heroName = recompense.level_up.first().Key;

        // Any nonzero is_buyed counts as bought; a bought option hides the active layout and shows
        // _gotIt instead.
        bool isBought = option.is_buyed != 0;        
        _activeLayout.SetActive(!isBought);
        
        var isHeroExist = _playerState.instance.state.heroes.by_id.ContainsKey(_heroName);

        PlayerHero prevHero;
        PlayerHero newHero;
        int prevExp = 0;
        var heroesLibrary = TheGame.ioc.getClass<IHeroesLibrary>();
        var heroDescriptor = heroesLibrary.heroById(_heroName);
        int maxLevelExp = 0;
        int newExp = recompense.level_up.first().Value;

        bool isLevelUp = false;
        // For an owned hero, the previous state is its current level and exp, and the new state
        // adds the granted exp and lets calculateLevel adjust level and exp by ref.
        if (isHeroExist)
        {
            var data = _playerState.instance.state.heroes.by_id[_heroName];
            prevHero = new PlayerHero();
            prevHero.id = _heroName;
            prevHero.l = data.level;
            prevHero.exp = data.exp;
            // Only the previous copy depends on data.l for its status; the new copy is always
            // marked available.
            if (data.l > 0)
                prevHero.status = GOHeroStatus.available;
            prevHero.goHero = _goHeroFactory.instance.getHero(_heroName, prevHero.l, 0);

            prevExp = data.exp;
            // The bar maximum is the exp span of the current level, needing a levels entry for
            // level + 1; for example, level entries of 100 and 250 exp give 150.
            maxLevelExp = heroDescriptor.levels[data.level + 1].exp - heroDescriptor.levels[data.level].exp;

            newHero = new PlayerHero();
            newHero.id = _heroName;
            newHero.l = data.l;
            newHero.exp = data.exp + newExp;
            _heroesLibrary.instance.calculateLevel(_heroName, ref newHero.l, ref newHero.exp);

            newHero.status = GOHeroStatus.available;
            newHero.goHero = _goHeroFactory.instance.getHero(_heroName, newHero.l, 0);
            if (newHero.level != data.level)
                isLevelUp = true;
        }
        else
        {
            // For an unowned hero, both copies start at level 0, and the new one gets only the
            // granted exp, so calculateLevel decides whether the offer unlocks it.
            prevHero = new PlayerHero();
            prevHero.id = _heroName;
            prevHero.l = 0;
            prevHero.exp = 0;
            prevHero.goHero = _goHeroFactory.instance.getHero(_heroName, prevHero.l, 0);

            newHero = new PlayerHero();
            newHero.id = _heroName;
            newHero.l = 0;
            newHero.exp = newExp;
            newHero.goHero = _goHeroFactory.instance.getHero(_heroName, newHero.l, 0);

            maxLevelExp = heroDescriptor.levels[prevHero.level + 1].exp - heroDescriptor.levels[prevHero.level].exp;

            _heroesLibrary.instance.calculateLevel(_heroName, ref newHero.l, ref newHero.exp);

            newHero.status = GOHeroStatus.available;
            newHero.goHero = _goHeroFactory.instance.getHero(_heroName, newHero.l, 0);
            if (newHero.level != prevHero.level)                            
                isLevelUp = true;               
          }

        // The portrait starts at the previous state; the animation towards the new state below
        // runs only while the option is unbought.
        _heroPortrait.Init(prevHero);

        _glowImage.gameObject.SetActive(_index == 0);

        //Backgrounds
        _background.sprite = _spritesMap.GetSprite("background_"+ _index);

        //Rarity border texture
        _rarityImage.sprite = GUIUtils.getBundledSprite(
                _resourceManager.instance,
                "ShopRarityBack",
                prevHero.goHero.Rarity.ToString().ToLower());

        //Hero texture
        var bigImage = GUIUtils.getBundledSprite(_resourceManager.instance, "HeroesViews", _heroName);

        // The bundle lookup can return null, in which case the hero image is hidden and no blurred
        // copies are made.
        if (bigImage != null)
        {
            _bluredTexture = SceneObjectInstance<ImageEffects>.instance.ApplyEffect(bigImage.texture, ImageEffects.TextureEffect.Blur);
            _bluredSprite = Sprite.Create(_bluredTexture, 
                new Rect(0, 0, _bluredTexture.width, _bluredTexture.height),
                new Vector2(0.5f, 0.5f));
           _heroImage.sprite = _bluredSprite;
            // Find returns null when the hero has no offset, ?. turns that into a null float?, and
            // ?? falls back to the current x; y is never changed.
            _heroImage.rectTransform.anchoredPosition 
                = new Vector2((float?)_heroOffsets.Find((HeroOffset h) => {return h.heroId == _heroName;})?.xOffset ?? _heroImage.rectTransform.anchoredPosition.x, _heroImage.rectTransform.anchoredPosition.y);        
        }
        else
        {
            _heroImage.gameObject.SetActive(false);
        }
        
        //Hero Name
        _heroNameText.text = _localization.instance.localizedOrKey(LocPath.Hero.Name(_heroName));

        //Frame Color
        string colorKey = _index == 1 ? "red" : "green";
        // Only index 0 gets a mapped colour, and since colorKey is "red" only at index 1, that
        // colour is always "green_top"; other items use white.
        _frameImage.color = _index == 0? _colorsMap.GetColor(colorKey + "_top"):Color.white;

        //Display texts if not bought
        if (!isBought)
        {
            _heroPortrait.heroPortrait.experience.animateWithLevels = true;
            _heroPortrait.heroPortrait.animateOfferUpgraded(prevHero, newHero, true);
            // The tape shows only when the offer takes the hero from level 0 above 0, that is,
            // when it unlocks the hero.
            _tapeImage.SetActive(prevHero.level == 0 && newHero.level > 0);

            // The default discount splash is added to the client option's own list, so when Init
            // runs again the list is no longer empty and no second splash is added.
            if (clientOption.splashes == null || clientOption.splashes.Count == 0)
            {
                if (clientOption.splashes == null)
                    clientOption.splashes = new List<SplashData>();

                var singleSplash = new SplashData()
                {
                    image = "discount",
                    scale = _index == 1 ? 0.8f : 1f,
                    color = _index == 1 ? SplashColorSet.Red : SplashColorSet.Green,
                    text = "<size=+20>" + clientOption.discount_rate + "%\n<size=-10>OFF!",
                    anchor = new List<float>() { 60f, 60f }
                };

                clientOption.splashes.Add(singleSplash);
            }
                

            updateSplashes(clientOption.splashes);

            //Slider text under portrait                        
            _upgradeText.text = string.Format(_localization.instance.localizedOrKey("dialog/offer_double/cards_amounth"), prevExp, maxLevelExp);
            //progress Count
            _expText.text = "+" + newExp.ToString();
            //Hero Level
            if (isLevelUp)
                _levelText.text = string.Format(_localization.instance.localizedOrKey("dialog/offer_double/description_levelup"), newHero.level);
            else
                _levelText.text = _localization.instance.localizedOrKey("dialog/offer_double/description_no_levelup");

            //BuyButton
            if (string.IsNullOrEmpty(offerItemData.beforeDiscountFormatedPrice))
            {
                // With no pre-discount price, only the current price is shown; otherwise both go
                // to setDiscountPrice.
                _buyButton.requiredMoney = offerItemData.formatedPrice;
            }
            else
            {
                _buyButton.setDiscountPrice(offerItemData.formatedPrice, offerItemData.beforeDiscountFormatedPrice);
            }
            _buyButton.button.onClick.AddListener(offerItemData.statAction);
            _buyButton.onClickedCheckSuccess = offerItemData.purchaseAction;
        }

        _gotIt.gameObject.SetActive(isBought);

        var heroColModel = TheGame.ioc.getClass<Game.HeroCollection.IHeroCollectionModel>();
        // Removing before adding keeps a single subscription when Init runs again from
        // OnHeroUpdated.
        heroColModel.onHeroUpdated -= OnHeroUpdated;
        heroColModel.onHeroUpdated += OnHeroUpdated;
    }    

    /// <summary>
    /// Widgets are created only once, one per splash present at that time. Later calls initialise
    /// up to the smaller of the two counts, so extra splashes are ignored and extra widgets keep
    /// their old data.
    /// </summary>
    void updateSplashes(List<Data.GameObjects.SplashData> splashes)
    {
        if (splashes != null)
        {
            if (_splashOffer == null)
            {
                _splashOffer = new List<GameGUI.Widgets.OfferSplash>();
                foreach (var splash in splashes)
                {
                    var sp = guiLoader.instance.loadWidget<GameGUI.Widgets.OfferSplash>(_splashGo.transform, false);
                    _splashOffer.Add(sp);
                }
            }
            for (int i =0; i < _splashOffer.Count && i < splashes.Count; ++i)
            {                
                _splashOffer[i].init(splashes[i]);
            }
        }
    }

    public void OnPurchased()
    {
        // This only flags the shared option state; the layout is not redrawn until Init runs
        // again.
        _option.is_buyed = 1;
    }

    void Clear()
    {
        var heroColModel = TheGame.ioc.getClass<Game.HeroCollection.IHeroCollectionModel>();
        heroColModel.onHeroUpdated -= OnHeroUpdated;
        if (_heroPortrait != null)
        {
            _heroPortrait.heroPortrait.clearPortraitMaterial();
            _heroPortrait.heroPortrait.clearRibbonMaterial();
            _heroPortrait.Clear();
        }

        if (_splashOffer != null)
        {
            foreach (var splash in _splashOffer)
                splash.clear();
        }

        // The sprite and texture made at runtime are destroyed and nulled, so a second Clear skips
        // them.
        if (_bluredSprite != null)
        {
            UnityEngine.Object.DestroyImmediate(_bluredSprite);
            _bluredSprite = null;
        }

        if (_bluredTexture != null)
        {
            UnityEngine.Object.DestroyImmediate(_bluredTexture);
            _bluredTexture = null;
        }
    }

    void OnHeroUpdated(PlayerHero prevHero, PlayerHero newHero)
    {
        // Updates about other heroes are ignored; this item is rebuilt from the arguments stored
        // by the last Init.
        if (prevHero.id == _heroName)
        {
            Clear();
            Init(_index, _option, _clientOption, _offerItemData);
        }
    }

    protected override void OnDestroy()
    {
        Clear();
        base.OnDestroy();
    }
}
