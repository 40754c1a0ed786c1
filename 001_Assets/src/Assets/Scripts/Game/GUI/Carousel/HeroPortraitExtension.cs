/*
 * Binds a PlayerHero to a carousel card. Init stores the hero, loads a HeroPortrait widget under
 * this object if none exists yet, and, depending on the serialized flags, attaches experience and
 * stamina overlays cloned from templates cached in Awake. Awake must therefore run before the
 * first Init. After sizing and tinting, the portrait button's single click goes through ItemClick
 * to the callback given in SetEnvironment. Clear resets the animator, the experience overlay and
 * heroTo, but keeps the portrait and overlays, which the next Init reuses.
 */
using System;
using System.Diagnostics;
using Data.GameObjects;
using GameGUI;
using GameGUI.Animations;
using GameGUI.Widgets;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class HeroPortraitExtension : MonoBehaviour, ICarouselItem<PlayerHero>
{
    /// <summary>
    /// Copy of the hero id, set in Init; it is null until then.
    /// </summary>
    [NonSerialized] private string _id;
    [SerializeField] protected bool showExperience;
    [SerializeField] protected bool showGear;
    [SerializeField] protected bool showGearUpg;
    [SerializeField] protected bool showStamina;                  //Состояние выносливости героя
    [SerializeField] protected bool noColorized;                  //Не перекрашивать
    [SerializeField] private HeroPortrait.HeroPortraitSize portraitSize;
    [SerializeField] private LayoutElement layoutElement;

    private ICarouselItem<PlayerHero> _carouselItemImplementation = null;

    public string id
    {
        get { return _id; }
    }

    public Action<HeroPortraitExtension> _onCardClick = null;
    public Action<HeroPortraitExtension> _onCardDoubleClick = null;
    protected Action<object, GameObject> _addUpgradeNotification = null;

    public ButtonExtended heroPortraitBtn;

    public bool collectionHero = false;
    /// <summary>
    /// Experience still needed for the next level, computed once in Init: ExpToLevelUp 500 and exp
    /// 320 give 180. It is not refreshed until Init runs again.
    /// </summary>
    private int _expDiff;

    public int expDiff
    {
        get { return _expDiff; }
    }

    #region Перемещение иконки выносливости

    public float staminaMargin = 4.0f;

    #endregion

    public HeroPortrait heroPortrait { get; set; }
    public PlayerHero Data { get; set; }

    /// <summary>
    /// The double-click handler is only replaced when one is passed, so a later call with just a
    /// click handler keeps the earlier one.
    /// </summary>
    public void SetEnvironment(Action<HeroPortraitExtension> onCardClick, Action<HeroPortraitExtension> onCardDoubleClick = null)
    {
        _onCardClick = onCardClick;
        if (onCardDoubleClick != null)
        {
            _onCardDoubleClick = onCardDoubleClick;
        }
    }

    public void Dispose()
    {
    }

    public RectTransform Rect { get { return (RectTransform)transform; } }

     /// <summary>
     /// Templates cached in Awake; loadCardElements clones them, so they must be loaded before the
     /// first Init.
     /// </summary>
     private HeroPortraitExperience _etalonExperiencePrefab;
    private HeroPortraitStamina _etalonStaminaPrefab;

    protected void Awake()
    {
        if (_etalonExperiencePrefab == null)
        {
            _etalonExperiencePrefab = HeroPortraitExperience.prefab();
        }
        
        if (_etalonStaminaPrefab == null)
        {
            _etalonStaminaPrefab = HeroPortraitStamina.prefab();
        }
    }

    protected HeroPortraitExperience _portraitExperience;
    private HeroPortraitStamina _portraitStamina;

    public virtual void Init(PlayerHero hero)
    {
        Data = hero;
        _id = hero.id;
        _expDiff = hero.goHero.ExpToLevelUp - hero.exp;
        

        // Must come first, because it creates heroPortrait and the overlays that the following
        // lines dereference.
        loadCardElements();
        heroPortrait.clearRibbonMaterial();

        if (showExperience)
        {
            _portraitExperience.init(heroPortrait);
        }
        if (showStamina)
        {
            _portraitStamina.init(heroPortrait, false, staminaMargin);
        }
        heroPortrait.isCollectionCard = showGearUpg;

        heroPortrait.initFromCast(Data, portraitSize);
        if (!showGear)
        {
            heroPortrait.toggleGear(false);
        }

        heroPortrait.setOnParentParams(Rect, layoutElement);

        if (hero.status == GOHeroStatus.available)
        {
            heroPortrait.reInitWeight();
        }

        // Removing the handler before adding it keeps a single ItemClick subscription when Init
        // runs again on the same card.
        heroPortraitBtn = heroPortrait.GetComponent<ButtonExtended>();
        heroPortraitBtn.onClickSingle -= ItemClick;
        heroPortraitBtn.onClickSingle += ItemClick;

        // Invoked with the hero and the portrait object, but only when a subclass has set it.
        if (_addUpgradeNotification != null)
        {
            _addUpgradeNotification(hero, heroPortrait.gameObject);
        }
        if (noColorized)
        {
            // Resets the portrait tint to white at full strength.
            heroPortrait.colorize(Color.white, 1f);
        }
        heroPortrait.resizeCard(portraitSize);
        heroPortrait.animator.enabled = true;
    }

    public void moveStamina()
    {
            
    }
    
    protected virtual void ItemClick()
    {
        if (_onCardClick != null)
        {
            _onCardClick(this);
        }                
    }

    /// <summary>
    /// The animator null check lets Clear run even when the portrait has no animator; the stamina
    /// overlay is left as it is.
    /// </summary>
    public void Clear()
    {
        heroPortrait.onDisableImpl();
        if (_portraitExperience != null)
        {
            _portraitExperience.Clear();
        }
        if (heroPortrait.animator != null)
        {
            heroPortrait.animator.enabled = false;
        }
        heroPortrait.heroTo = null;
    }

    /// <summary>
    /// Creates each piece at most once per card: the portrait through the GUI loader, then stamina
    /// and experience clones parented under it when their flags are on. On a reused card the
    /// existing experience overlay gets setLockPosition instead of being recreated.
    /// </summary>
    private void loadCardElements()
    {
        if (heroPortrait == null)
        {
            heroPortrait = TheGame.ioc.getClass<IGUILoader>().loadWidget<HeroPortrait>(gameObject.transform);
        }

        if (_portraitStamina == null && showStamina)
        {
            _portraitStamina = _etalonStaminaPrefab.dupe();
            _portraitStamina.transform.SetParent(heroPortrait.gameObject.transform);
        }

        if (_portraitExperience == null && showExperience)
        {
            _portraitExperience = _etalonExperiencePrefab.dupe();
            _portraitExperience.transform.SetParent(heroPortrait.gameObject.transform);
        }
        else if (showExperience)
        {
            _portraitExperience.setLockPosition();
        }
    }
}
