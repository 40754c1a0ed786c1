/*
 * Manages the experience bar attached under a hero portrait: the rarity-coloured frame and fill,
 * the exp text, the lock, the upgrade arrow and an animated fill for gained experience. init
 * attaches the bar to a portrait and registers its graphics with the portrait's button. On enable,
 * it reads the portrait's hero, sets the slider range and text, then runs showAnimations.
 * showAnimations sets Animator states and, when heroTo is the same hero, tweens the experience
 * from hero to heroTo. _slider holds the starting value and _sliderAdditional the running tweened
 * value. onAfterInitialUpdate fires once per enable, and onExperienceAnimationComplete fires when
 * the tween ends or Clear cuts it short.
 */
using System;
using System.Linq;
using Common;
using Data.GameObjects;
using GameGUI.Animations;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;
using Platform;
using Slider = UnityEngine.UI.Slider;

namespace GameGUI.Widgets
{
    public class HeroPortraitExperience : MonoBehaviour
    {
        /// <summary>
        /// At maximum level, both sliders' max and value are set to this, so the bar reads full.
        /// animateExperience also compares normalizedValue against it, meaning a full bar.
        /// </summary>
        private const int MaximumLevelSliderValue = 1;

        [SerializeField] Sprite[] _backgrounds;
        [SerializeField] Image _background;
        [SerializeField] Image _frame;
        [SerializeField] Image _sliderFill;
        [SerializeField] Image _sliderFillAdditional;
        [SerializeField] Slider _slider;
        [SerializeField] Slider _sliderAdditional;
        [SerializeField] Text _expText;
        [SerializeField] Animator _animator;
        [SerializeField] GameObject _lock;
        [SerializeField] RectTransform _lockRect;
        [SerializeField] GameObject _arrow;
        [SerializeField] GameObject _lockIcon;

        public bool upgradable;

        private Vector3 CollectionAnchor = new Vector3(-23f, 370f, 0f);
        private Vector3 HeroInfoAnchor = new Vector3(-23f, 384f, 0f);

        public bool animateWithLevels;
        public bool animatePowerUp;
        /// <summary>
        /// While false, each update call moves the lock to HeroInfoAnchor. setLockPosition sets it
        /// to true.
        /// </summary>
        public bool rePositionLock;

        public HeroPortrait portrait { get; private set; }

        private bool _isMaximumLevel;
        private bool _initialUpdateDone;
        private bool _isExpAnimated;
        
        /// <summary>
        /// Explicit casts of the portrait's heroes: a null hero gives null, and a hero of another
        /// type throws InvalidCastException.
        /// </summary>
        private PlayerHero hero { get { return (PlayerHero)portrait.hero; } }
        private PlayerHero heroTo { get { return (PlayerHero)portrait.heroTo; } }

        private LazyInjection<GameGUI.Animations.IGUIAnimation> _guiAnimation = new LazyInjection<Animations.IGUIAnimation>();
        private LazyInjection<Game.IHeroesLibrary> _heroesLibrary = new LazyInjection<Game.IHeroesLibrary>();

        public System.Action<HeroPortraitExperience> onAfterInitialUpdate;
        public System.Action<HeroPortraitExperience> onExperienceAnimationComplete;

        /// <summary>
        /// OnEnable returns early unless a portrait, its hero and an initialized Animator are all
        /// present. In that case _initialUpdateDone stays false and onAfterInitialUpdate does not
        /// fire.
        /// </summary>
        private bool initialized { get {
            if (portrait == null || hero == null) return false;
            if (!_animator.isInitialized) return false;
            return true;
        }}

        public static HeroPortraitExperience prefab()
        {
            return Resources.Load<HeroPortraitExperience>("GUI/Widgets/HeroPortraitExperience");
        }

        private void OnEnable()
        {
            // The additional slider stays hidden until animateExperience shows it.
            _slider.gameObject.SetActive(true);
            _sliderAdditional.gameObject.SetActive(false);
            _initialUpdateDone = false;
            if (!initialized) return;
            _isMaximumLevel = hero.isMaximumLevel(_heroesLibrary.instance);
            update(hero.goHero.Rarity, hero.exp, hero.goHero.ExpToLevelUp, hero.isHire());
            showAnimations();
        }

        public HeroPortraitExperience init(HeroPortrait target)
        {
            portrait = target;
            GUIUtils.defaults(this, target.transform, null);
            var thisRectTransform = GetComponent<RectTransform>();
            thisRectTransform.anchorMin = Vector2.zero;
            thisRectTransform.anchorMax = new Vector2(1f, 0f);
            // The anchors span the parent's bottom edge. These offsets keep the current height and
            // sit the bar below the portrait, overlapping it by one unit. For example, a height of
            // 40 gives a bottom edge at −39 and a top edge at +1.
            thisRectTransform.offsetMin = new Vector2(0f, -thisRectTransform.rect.height + 1);
            thisRectTransform.offsetMax = new Vector2(0f, 1);
            addPortraitTargetGraphic();
            target.experience = this;
            return this;
        }

        public void update(bool heroNameChanged, bool isCollection)
        {
            // Toggling the object off and back on makes OnEnable rebuild the bar from the current
            // hero.
            gameObject.SetActive(false);

            // When the hero's image changed, the running tween is stopped and the flag cleared, so
            // the next rebuild resets _sliderAdditional to 0 instead of keeping the old hero's
            // value.
            if (heroNameChanged) {
                _isExpAnimated = false;
                _guiAnimation.instance.stopAnimationRecursive(gameObject);
            }

            // The arrow appears only when no target hero is set and the hero can be upgraded.
            var isUpgradable = heroTo == null && hero.isUpgradable(_heroesLibrary.instance);
            _lock.SetActive(hero.isLocked());
            if (!rePositionLock) {
                _lockRect.localPosition = HeroInfoAnchor;
            }
           _arrow.SetActive(isUpgradable);
           gameObject.SetActive(true);
        }

        public void setLockPosition()
        {
            rePositionLock = true;
            _lockRect.localPosition =HeroInfoAnchor;
        }


        /// <summary>
        /// start is the exp within the current level, and added is the amount to add. The tween
        /// runs from 0 to added after a one-second delay, and each tick draws start plus the
        /// tweened value on _sliderAdditional.
        /// </summary>
        public void animateExperience(int start, int added)
        {
            var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>();
            var heroTemplate = heroesLibrary.heroById(hero.id);

            _animator.SetBool("upgradable", false);
            setExperienceSlider(start);
            setExperienceText(start, false);
            // The duration is one second per 14 exp, clamped to 2–3.5 seconds. For example, 14 exp
            // gives 2, 42 gives 3, and 70 gives 3.5.
            var time = Mathf.Clamp(added / 14f, 2, 3.5f);
            var startLevel = hero.level;
            _isExpAnimated = true;
            var levelWasChanged = false;
            var animationSettings = new NumberAdditionSettings {
                target = gameObject, from = 0, to = added, time = time, delay = 1, easeType = animateWithLevels ? iTween.EaseType.linear : iTween.EaseType.easeOutCubic,
                onChange = value => {
                    var current = start + value.roundFloat();
                    // Each tick turns exp into a cumulative total, finds the last level whose
                    // threshold it reaches, and rescales the sliders to that level's span. Example
                    // with thresholds [0,10,30,60]: startLevel 1, start 5 and value 20 give a
                    // total of 35. That makes currentLevel 2, a span of 60−30 = 30, and a shown
                    // value of 5.
                    if (animateWithLevels)
                    {
                        current += heroTemplate.levels[startLevel].exp;
                        var currentLevel = heroTemplate.levels.FindLastIndex(l => l.exp <= current);
                        var level = Math.Min(heroesLibrary.maximumHeroLevel, currentLevel + 1);
                        var maxSliderValue = heroTemplate.levels[level].exp - heroTemplate.levels[currentLevel].exp;
                        _slider.minValue = _sliderAdditional.minValue = 0;
                        _slider.maxValue = _sliderAdditional.maxValue = maxSliderValue;
                        current -= heroTemplate.levels[currentLevel].exp;
                        // Once the level differs from the starting one, the base slider is emptied
                        // so only the additional fill shows progress.
                        if (startLevel != currentLevel) _slider.value = 0;
                        // At level 0, the portrait's colour follows progress through that level,
                        // and the lock state is sent on the first tick.
                        if (currentLevel == 0)
                        {
                            if (value.roundFloat() == 0 ) _animator.SetBool("locked", hero.isLocked());
                            portrait.colorize(Color.white, (float)current / maxSliderValue);
                        }
                        else
                        {
                            portrait.colorize(Color.white, 1);
                        }
                        // A value lower than the last tick's means a level boundary was crossed.
                        // Reaching level 1 fires an unlock trigger on the portrait, and reaching a
                        // higher level fires OfferUpgrade.
                        if (_sliderAdditional.value > current)
                        {
                            if (currentLevel == 1)
                            {
                                portrait.GetComponent<Animator>().SetTrigger(animatePowerUp ? "PowerUpUnlock" : "OfferUnlock");
                                _animator.SetBool("unlocking", hero.isLocked() && heroTo != null && !heroTo.isLocked());
                            }
                            else if (currentLevel > 1)
                            {
                                portrait.GetComponent<Animator>().SetTrigger("OfferUpgrade");
                                if (!levelWasChanged)
                                {
                                    _animator.SetBool("unlocking", hero.isLocked() && heroTo != null && !heroTo.isLocked());
                                }
                            }
                            if (!levelWasChanged) levelWasChanged = true;
                        }
                        
                        portrait.setLevel(currentLevel);
                    }
                    setExperienceText(current, false);
                    _sliderAdditional.value = current;
                },
                onComplete = () => {
                    _isExpAnimated = false;
                    if (onExperienceAnimationComplete != null) onExperienceAnimationComplete(this);
                }
            };
            // The portrait's added-count label follows the tweened amount, for example "x12".
            if (portrait.addedCountText != null) animationSettings.onChange += value =>
                portrait.addedCountText.text = "x" + value.roundFloat();
            if (added > 0)
            {
                _slider.gameObject.SetActive(true);
                // On completion, the additional fill flashes, and the base slider is hidden if the
                // bar ended upgradable.
                animationSettings.onComplete += () => {
                        _sliderAdditional.GetComponent<Animator>().SetBool("flash", true);
                        if (_animator.GetBool("upgradable")) _slider.gameObject.SetActive(false);
                    };
                animationSettings.onChange += value => {
                        // Each tick, the bar counts as upgradable when it is full and the hero is
                        // not at maximum level.
                        upgradable = !_isMaximumLevel && _sliderAdditional.normalizedValue >= MaximumLevelSliderValue;
                        _animator.SetBool("upgradable", upgradable);
                    };
            }
            else
            {
                _sliderAdditional.GetComponent<Animator>().SetBool("flash", false);
            }
            // onChange is invoked once at 0 so the bar and text show the starting state during the
            // one-second delay before the tween moves.
            animationSettings.onChange(0);
            _sliderAdditional.gameObject.SetActive(true);
            _guiAnimation.instance.changeNumber(animationSettings);
        }

        /// <summary>
        /// Stops any tween on this object. If one was running, the completion callback is still
        /// raised so listeners are not left waiting.
        /// </summary>
        public void Clear()
        {
            _guiAnimation.instance.stopAnimationRecursive(gameObject);
            if (_isExpAnimated && onExperienceAnimationComplete != null) onExperienceAnimationComplete(this);
        }

        /// <summary>
        /// The text is made fully transparent rather than deactivated. The lock is not touched.
        /// </summary>
        public void hideExceptLock()
        {
            _background.gameObject.SetActive(false);
            _slider.gameObject.SetActive(false);
            _sliderAdditional.gameObject.SetActive(false);
            _frame.gameObject.SetActive(false);
            _expText.color = new Color(0, 0, 0, 0);
        }

        private void setParams()
        {
            gameObject.SetActive(true);
            _initialUpdateDone = false;
            if (!initialized) return;
            _isMaximumLevel = hero.isMaximumLevel(_heroesLibrary.instance);
            update(hero.goHero.Rarity, hero.exp, hero.goHero.ExpToLevelUp, hero.isHire());
            _animator.forceState("idle");
            showAnimations();
        }

        /// <summary>
        /// The frame sprite is indexed by the rarity's enum value, so _backgrounds needs an entry
        /// for each rarity. A hired hero gets a full bar, and the lock icon is shown in place of
        /// the text.
        /// </summary>
        private void update(GOHeroRarity heroRarity, int current, int max, bool isHire)
        {
            _frame.sprite = _backgrounds[(int)heroRarity];
            var settings = GUIConstant.settings.rarityColors(heroRarity);
            _sliderFillAdditional.color = _sliderFill.color = settings.experienceBarFillColor;
            _background.color = settings.experienceBarBackColor;
            // A running tween keeps its value, and otherwise the additional fill starts empty.
            if (!_isExpAnimated) _sliderAdditional.value = 0;
            _sliderAdditional.maxValue = _slider.maxValue = _isMaximumLevel ? MaximumLevelSliderValue : max;
            setExperienceSlider(isHire ? max : current);
            setExperienceText(current, isHire);
        }

        /// <summary>
        /// Walks up the levels, subtracting each level's span while exp covers it, and stops when
        /// the next level is maximumHeroLevel. For example, thresholds [0,10,30,60], level 0 and
        /// exp 25 subtract 10 to reach level 1 with 15 left. The next span of 20 is more than 15,
        /// so it returns 1. levels[level + 1] must exist.
        /// </summary>
        public static int levelForAdditionalExp(string heroId, int level, int exp)
        {
            var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>();
            var heroTemplate = heroesLibrary.heroById(heroId);
            var levelExp = 0;
            while (true)
            {
                levelExp = heroTemplate.levels[level + 1].exp - heroTemplate.levels[level].exp;
                if (heroesLibrary.maximumHeroLevel != level + 1 && levelExp <= exp)
                {
                    level += 1;
                    exp -= levelExp;
                    continue;
                }
                break;
            }
            return level;
        }

        private void showAnimations()
        {
            var isUpgradable = heroTo == null && hero.isUpgradable(_heroesLibrary.instance);
            var unlocking = hero.isLocked() && heroTo != null && !heroTo.isLocked();
            // The locked state takes precedence over the move state.
            if (hero.isLocked()) _animator.forceState("locked");
            else if (isUpgradable) _animator.forceState("move");
            // With animateWithLevels, animateExperience sets these parameters itself on each tick.
            if (!animateWithLevels)
            {
                _animator.SetBool("locked", hero.isLocked());
                _animator.SetBool("upgradable", isUpgradable);
                _animator.SetBool("unlocking", hero.isLocked() && heroTo != null && !heroTo.isLocked());
            }
            // A transition only animates when heroTo is the same hero. Plain mode adds heroTo.exp
            // − hero.exp. Level mode compares cumulative totals: thresholds [0,10,30], level 1
            // with exp 5 (total 15) to level 2 with exp 3 (total 33) adds 18.
            if (heroTo != null && hero.id == heroTo.id)
            {
                var from = hero.exp;
                var added = heroTo.exp - hero.exp;
                if (animateWithLevels)
                {
                    var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>();
                    var heroTemplate = heroesLibrary.heroById(hero.id);
                    added = heroTemplate.levels[heroTo.level].exp + heroTo.exp - (heroTemplate.levels[hero.level].exp + hero.exp);
                }

                animateExperience(from, added);
            }
            // Ensures onAfterInitialUpdate runs once per enable cycle, since OnEnable resets the
            // flag.
            if (!_initialUpdateDone)
            {
                _initialUpdateDone = true;
                if (onAfterInitialUpdate != null) onAfterInitialUpdate(this);
            }
        }

        private void setExperienceSlider(int current)
        {
            _slider.value = _isMaximumLevel ? MaximumLevelSliderValue : current;
        }

        private void setExperienceText(int current, bool isHire)
        {
            // The max comes from the slider. At maximum level, when that max is 1, "MAX" is shown
            // instead.
            var max = (int)_slider.maxValue;
            _expText.text = string.Format("{0}/{1}",
                      GUIUtils.formatNumber(current, false),
                      _isMaximumLevel ? "MAX" : GUIUtils.formatNumber(max, false));
           _expText.gameObject.SetActive(!isHire);
           _lockIcon.gameObject.SetActive(isHire);
        }

        private void addPortraitTargetGraphic()
        {
            // Registers the bar's graphics with the portrait's ButtonExtended. The `true` argument
            // also collects lock images that are currently inactive.
            var buttonExtended = portrait.GetComponent<ButtonExtended>();
            var frame = Platform.SceneUtils.findChildRecursive<Graphic>(gameObject, "Frame");
            buttonExtended.addTargetGraphic(frame);
            buttonExtended.addTargetGraphic(_expText);
            buttonExtended.addTargetGraphic(_sliderFill);
            buttonExtended.addTargetGraphic(_sliderFillAdditional);
            buttonExtended.addTargetGraphic(_sliderFillAdditional);
            buttonExtended.addTargetGraphic(_arrow.GetComponent<Image>());
            var lockImages = _lock.GetComponentsInChildren<Image>(true);
            foreach (var lockImage in lockImages)
            {
                buttonExtended.addTargetGraphic(lockImage);
            }
        }
    }
}
