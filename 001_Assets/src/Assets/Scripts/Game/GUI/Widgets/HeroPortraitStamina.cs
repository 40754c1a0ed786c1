/*
 * Draws a hero's stamina under a HeroPortrait as a row of animated parts, together with a recovery
 * text group and a red tint that fade as stamina recovers. init attaches the overlay to a
 * portrait. Each OnEnable starts a coroutine that polls the initialized property every frame; that
 * property grows the parts to match MaxStamina and runs initialUpdate once, on its first
 * successful check. update then sets each part's Active flag and starts a countdown to the next
 * stamina point, or shows a status label when the hero is on duty, rented or in love. A second
 * coroutine waits for the part blink animations to end and then tells the portrait that stamina
 * has appeared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data;
using Data.GameObjects;
using Game;
using Game.Quest;
using GameGUI.Animations;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
    public class HeroPortraitStamina : MonoBehaviour
    {
        public const string BlinkInState = "BlinkIn";
        public const string BlinkOutState = "BlinkOut";
        private const string PartActive = "Active";

        private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();
        private readonly LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();

        /// <summary>
        /// Called at the end of initialUpdate, so once per enable or per name change.
        /// </summary>
        public System.Action<HeroPortraitStamina> onAfterInitialUpdate;

        [SerializeField] private TextMeshProUGUI _recoveryText;
        [SerializeField] private CanvasGroup _recoveryGroup;
        [SerializeField] private LayoutGroup _staminaContainer;
        [SerializeField] private Image _staminaPartPrefab;

        public HeroPortrait portrait { get; private set; }
        private PlayerHero hero { get { return (portrait.hero as PlayerHero); } }

        /// <summary>
        /// When set, initialUpdate marks the last active part with Cycle, and cycledStaminaPart
        /// then returns it.
        /// </summary>
        private bool _flashLastPart;

        private bool _initialUpdateDone;

        /// <summary>
        /// -1 lies outside the clamped 0..1 range, so the next assignment that reaches the
        /// comparison in recovered is never skipped as unchanged.
        /// </summary>
        private float _recovered = -1;

        public Animator cycledStaminaPart
        {
            // Null when no part has Cycle set.
            get { return _staminaParts.Find(item => item.GetBool("Cycle")); }
        }

        private List<Animator> _staminaParts = new List<Animator>();

        /// <summary>
        /// This is not a pure check. It also grows or hides parts to match MaxStamina, and on its
        /// first true result since OnEnable or a name change it runs initialUpdate. It stays false
        /// until the portrait holds a PlayerHero and, while the container is shown, the first
        /// part's animator is initialized.
        /// </summary>
        public bool initialized
        {
            get
            {
                if (portrait == null || hero == null)
                {
                    return false;
                }

                setStaminaParts(toStaminaParts(hero.goHero.MaxStamina));

                if (_staminaContainer.gameObject.activeSelf && !_staminaParts[0].isInitialized)
                {
                    return false;
                }

                if (!_initialUpdateDone)
                {
                    _initialUpdateDone = true;
                    initialUpdate();
                }
                return true;
            }
        }

        private int _battleStaminaCost;

        private void Awake()
        {
            // The template part stays hidden; only its clones are shown.
            _staminaPartPrefab.gameObject.SetActive(false);
            // Stamina per part; toStaminaParts divides by it.
            _battleStaminaCost = TheGame.ioc.getClass<IHeroesLibrary>().battleStaminaCost;
        }

        private void OnEnable()
        {
            // Cleared so that the coroutine's first successful check replays the initial states.
            _initialUpdateDone = false;
            StartCoroutine(waitInitializedAndUpdate());
        }

        public float recovered
        {
            get { return _recovered; }
            // Heroes that are busy, locked or disabled by the selection popup keep their current
            // display. Otherwise the value is clamped to 0..1 and ignored if it is approximately
            // unchanged. For example, 0.25 gives alpha 0.75, which shows the group and tints the
            // portrait red at 0.75, while 1 gives alpha 0 and hides the group.
            set
            {
                // проверка на состояния в которых нельзя увидеть надпись восстановления - "на задании", "аренда", "поиск любви"
                if (hero.isOnDuty() || hero.isOnRent() || hero.isLocked() || hero.inLove())
                {
                    return;
                }
                
                // проверка героя на попапе такссы
                if (portrait.isDisableBySelectedMerks)
                {
                    return;
                }
                value = Mathf.Clamp(value, 0, 1);
                if (Mathf.Approximately(value, _recovered))
                {
                    return;
                }
                var alpha = 1 - value;
                _recoveryGroup.alpha = alpha;
                _recoveryGroup.gameObject.SetActive(alpha > 0);
                portrait.colorize(Color.red, alpha);
                _recovered = value;
            }
        }

        public static HeroPortraitStamina prefab()
        {
            return Resources.Load<HeroPortraitStamina>("GUI/Widgets/HeroPortraitStamina");
        }

        /// <summary>
        /// Covers the portrait with this overlay, registers it as portrait.stamina and moves the
        /// part container down past the margin and any experience bar already on the portrait. For
        /// example, margin 4, bar height 10 and row height 12 give offsetMin.y -26 and offsetMax.y
        /// -14.
        /// </summary>
        public HeroPortraitStamina init(HeroPortrait portrait, bool flashLastPart = false, float margin = 4.0f)
        {
            this.portrait = portrait;
            _flashLastPart = flashLastPart;

            GUIUtils.defaults(this, portrait.transform);
            GUIUtils.fillParent(GetComponent<RectTransform>());
            portrait.stamina = this;

            var portraitButton = portrait.GetComponent<ButtonExtended>();
            portraitButton.addTargetGraphic(_recoveryText);

            RectTransform containerRect = _staminaContainer.GetComponent<RectTransform>();

            float staminaSize = containerRect.rect.height;
            float expSize = portrait.experience == null
                ? 0
                : portrait.experience.GetComponent<RectTransform>().rect.height;

            containerRect.offsetMin = new Vector2(0, -margin - expSize - staminaSize);
            containerRect.offsetMax = new Vector2(0, -margin - expSize);

            return this;
        }


        /// <summary>
        /// Only forgets the last recovered value, so the next assignment is applied again.
        /// </summary>
        public void Clear()
        {
            _recovered = -1;
        }

        public void update(bool heroNameChanged)
        {
            if (heroNameChanged)
            {
                // Makes initialized run initialUpdate again on its next successful check.
                _initialUpdateDone = false;
            }

            if (!initialized)
            {
                return;
            }

            PlayerHero hero = this.hero;

            // With battleStaminaCost 10, MaxStamina 50 and stamina 27, there are 5 parts and 2 of
            // them are Active; integer division drops the remaining 7.
            var partsAll = toStaminaParts(hero.goHero.MaxStamina);
            var partsActive = toStaminaParts(hero.stamina);

            if (hero.isLocked() || !_playerState.instance.state.getGlobalFlag(GlobalFlags.tutorial_finished))
            {
                // hide stamina images from uiheroportrait
                _staminaContainer.gameObject.SetActive(false);
            }
            else
            {
                // restore state with all images
                _staminaContainer.gameObject.SetActive(true);
                setStaminaParts(partsAll);
            }

            // Runs even while the container is hidden; the parts already exist because the
            // initialized check created them.
            for (var i = 0; i < partsAll; i++)
            {
                _staminaParts[i].SetBool(PartActive, i < partsActive);
            } // for

            // The appearance coroutine is started only when the portrait has no heroTo.
            if (portrait.heroTo == null)
            {
                StartCoroutine(waitAnimationTellStaminaAppeared());
            }

            if (!hero.isLocked())
            {
                GetComponent<Animator>().SetBool("Recovering", hero.isRecovering());
            }

            // A single remaining part is tinted with the warning colour.
            _staminaParts[0].GetComponent<Image>().color = partsActive == 1 ? GUIConstant.ColorWarning : Color.white;

            // The on-duty, rent and love checks run in this order. Each removes the timer and sets
            // its own label, so when several apply, the last one's label is shown.
            if (hero.isOnDuty())
            {
                _guiTimer.instance.tryRemoveTimer(_recoveryText);
                _recoveryText.text = TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey("dialog/general/on_duty");
                
                _recoveryGroup.alpha = 1;
                _recoveryGroup.gameObject.SetActive(true);
            }
            else {
                _guiTimer.instance.createUpdateTimer(
                            GUITimerSettings.fromDuration(_recoveryText, hero.timeUntilNextStamina(_serverTime.instance)));
            }

            if(hero.isOnRent())
            {
                _guiTimer.instance.tryRemoveTimer(_recoveryText);
                _recoveryText.text = TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey("dialog/general/mercenary");
                
                _recoveryGroup.alpha = 1;
                _recoveryGroup.gameObject.SetActive(true);
            }
            
            
            if (hero.inLove())
            {
                _guiTimer.instance.tryRemoveTimer(_recoveryText);
                _recoveryText.text = TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey("dialog/general/coupling");
                _recoveryGroup.alpha = 1;
                _recoveryGroup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Polls once per frame; the initialized getter does the setup work on the frame it first
        /// succeeds.
        /// </summary>
        public IEnumerator waitInitializedAndUpdate()
        {
            while (!initialized)
            {
                yield return null;
            }
            update(false);
        }

        /// <summary>
        /// Jumps the animators straight to their end states instead of playing transitions: active
        /// parts go to BlinkIn, the rest to BlinkOut, and the root to Locked, Recovering or
        /// Recovered. Resetting _recovered to -1 keeps the setter from skipping the value. A
        /// recovering hero gets 0, which means full red tint and visible text; any other hero gets
        /// 1.
        /// </summary>
        private void initialUpdate()
        {
            PlayerHero hero = this.hero;

            var partsAll = toStaminaParts(hero.goHero.MaxStamina);
            var partsActive = toStaminaParts(hero.stamina);

            for (var i = 0; i < partsAll; i++)
            {
                Animator partAnimator = _staminaParts[i];
                partAnimator.forceState(i < partsActive ? BlinkInState : BlinkOutState);
            }
            GetComponent<Animator>()
                .forceState(hero.isLocked() ? "Locked" : hero.isRecovering() ? "Recovering" : "Recovered");
            if (_flashLastPart && partsActive > 0)
            {
                _staminaParts[partsActive - 1].SetBool("Cycle", true);
            }

            _recovered = -1f;
            recovered = hero.isRecovering() ? 0.0f : 1.0f;

            if (onAfterInitialUpdate != null)
            {
                onAfterInitialUpdate(this);
            }
        }

        /// <summary>
        /// The pool only grows. Surplus parts are deactivated rather than destroyed, so 6 pooled
        /// parts with partsAll 4 leave parts 4 and 5 hidden. New clones are added to the portrait
        /// button's target graphics.
        /// </summary>
        private void setStaminaParts(int partsAll)
        {
            ButtonExtended portraitButton = portrait.GetComponent<ButtonExtended>();
            for (var i = _staminaParts.Count; i < partsAll; i++)
            {
                Image image = _staminaPartPrefab.dupe();
                Animator animator = image.GetComponent<Animator>();
                portraitButton.addTargetGraphic(image);

                _staminaParts.Add(animator);
            }
            for (var i = 0; i < _staminaParts.Count; i++)
            {
                _staminaParts[i].gameObject.SetActive(i < partsAll);
            }
        }

        /// <summary>
        /// Each frame, scans the parts in order and stops at the first one that is not at the end
        /// (normalizedTime 1 or more) of the state matching its Active flag. The wait ends once
        /// every part is finished, or when an uninitialized animator turns up before that first
        /// unfinished part.
        /// </summary>
        private IEnumerator waitAnimationTellStaminaAppeared()
        {
            bool _animating = true;
            while (_animating)
            {
                yield return null;

                for (var i = 0; i < _staminaParts.Count; i++)
                {
                    Animator animator = _staminaParts[i];
                    if (!animator.isInitialized)
                    {
                        _animating = false;
                    }
                    else
                    {
                        var active = animator.GetBool(PartActive);
                        AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
                        if (current.normalizedTime < 1 || !current.IsName(active ? BlinkInState : BlinkOutState))
                        {
                            break;
                        }
                        if (i == _staminaParts.Count - 1)
                        {
                            _animating = false;
                        }
                    }
                }
            }

            portrait.GetComponent<Animator>().SetBool("StaminaAppeared", true);
            portrait.checkRunUpdateStamina();
        }

        private int toStaminaParts(int stamina)
        {
            return stamina / _battleStaminaCost;
        }
    }
}
