/*
 * Carousel card for a hero offered on the market. Init stores the offer, refreshes the seller
 * profile only when its userId string differs from the offer's name, shows a mercenary copy of the
 * hero with the price as a premium reward, and greys the portrait when stamina is 0. The hero
 * button opens the context through the callback set by SetEnvironment, only for heroes with
 * stamina; clicking the profile closes it.
 */
using System;

using Data.GameObjects;

using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary {
  public class MarketHeroCard : MonoBehaviour, ICarouselItem<MarketHeroGO> {
    // Data - информация о герое на рынке
    
    [SerializeField] ProfileView _userProfile;
    [SerializeField] public HeroPortraitExtension hero;
    [SerializeField] Button _heroBtn;
    [SerializeField] RewardPanel _reward;
    
    private ICarouselItem<PlayerHero> _carouselItemImplementation;
    public float staminaMargin = 4;
    public MarketHeroGO Data { get; set; }
    public RectTransform Rect { get { return transform as RectTransform; } }

    public event Action<MarketHeroCard> _onContextOpen;
    public event Action _onContextClose;

    public void Clear() {
    }

    public void Dispose() {
    }

    public void SetEnvironment(System.Action<MarketHeroCard> onContextOpen, System.Action onContextClose) {
      _onContextOpen = onContextOpen;
      _onContextClose = onContextClose;
    }

    public void Init(MarketHeroGO data) {
      Data = data;

      if(_userProfile.userId.ToString() != data.name) {
        _userProfile.update(data.name);
      }
    
      var card = PlayerHeroExtension.copyMerc(data.hero, data.hero.id, data.hero.id, data.battles_left);
      hero.Init(card);
      _reward.setRewards(new Game.Auxiliary.RecompenseHelper { premium = (int)data.price });

      hero.heroPortrait.colorize(
        Data.hero.stamina == 0 ? GUIConstant.ColorPaltry : Color.white,
        1.0f);
      _heroBtn.onClick.RemoveAllListeners();
      _heroBtn.onClick.AddListener(() => {
        if (_onContextOpen != null && Data.hero.stamina != 0) {
          _onContextOpen(this);
        }
      });

      // Removed before adding so repeated Init calls on a reused card keep a single handler.
      _userProfile.onProfileClick -= closeContext;
      _userProfile.onProfileClick += closeContext;
    }

    void closeContext() {
      if (_onContextClose != null) {
        _onContextClose();
      }
    }
  }
}
