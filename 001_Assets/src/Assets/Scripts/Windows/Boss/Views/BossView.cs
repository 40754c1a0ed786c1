/*
 * Shows one boss battle panel: boss title and region, enemy portraits, clan rewards, total and
 * per-player progress bars, timers, action buttons and a lock overlay. Outside code fills it
 * through the public setters, and the button clicks it wires in Awake come back out as the
 * onAttack, onActivate, onClaim and onStat events. Drawing of the total progress bar waits one
 * frame in a coroutine run through the home thread helper. Text comes through a GUILocalized
 * component on the same object, and services are resolved lazily through LazyInjection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data;
using Data.GameObjects;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Widgets;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Common;
using Core;
using Game.Auxiliary;
using Game.Battle;

namespace GameGUI.Windows
{
    public class BossView : MonoBehaviour, IBossView, ILockableView
    {
        [SerializeField]
        private TextMeshProUGUI     _battleName;
        [SerializeField]
        private TextMeshProUGUI     _regionName;
        [SerializeField]
        private GameObject          _clanRewardText;
        [SerializeField]
        private RewardPanel         _clanReward;
        [SerializeField]
        private GameObject          _clanShareRewardText;
        [SerializeField]
        private RewardPanel         _clanShareReward;
        [SerializeField]
        private GameObject          _failDescription1;
        [SerializeField]
        private GameObject          _failDescription2;
        [SerializeField]
        private ItemsListView       _enemiesList;
        [SerializeField]            
        private Button              _fightButton;
        [SerializeField]
        private Button              _activateButton;
        [SerializeField]
        private Button              _claimButton;
        [SerializeField]
        private Button              _continueButton;
        [SerializeField]
        private Button              _statButton;
        [SerializeField]            
        private Transform           _progressContainer;
        [SerializeField]            
        private Text                _progressText;
        [SerializeField]            
        private Text                _playerProgressText;
        [SerializeField]
        private Slider              _progress;
        [SerializeField]
        private Image               _progressAdditional;
        [SerializeField]
        private Text                _timerText;
        [SerializeField]
        private Text                _waitForActivate;
        [SerializeField]
        private Text                _activateText;
        [SerializeField]
        private Image               _bossImage;
        [SerializeField]
        private Image               _backImage;
        [SerializeField]
        private Image               _frameImage;
        [SerializeField]
        private TimerRound          _cooldownTimer;
        [SerializeField]
        private GameObject          _lockedImage;
        [SerializeField]
        private RectTransform       _titleBackRect;
        [SerializeField]
        private Image               _titleBack;

        /// <summary>
        /// The component is looked up on first access and kept in __localized, so later calls skip
        /// GetComponent.
        /// </summary>
        private GUILocalized _localized
        {
            get
            {
                if (__localized == null)
                    __localized = GetComponent<GUILocalized>();
                return __localized;
            }
        }

        private GUILocalized    __localized;
        
        /// <summary>
        /// Localization key placed after the point count in both the total and the player progress
        /// texts.
        /// </summary>
        private const string    BossPointsLoc = "dialog/event/count/points";
    
        private LazyInjection<IGUITimer>            _guiTimer          = new LazyInjection<IGUITimer>();
        private LazyInjection<IResourceManager>     _resourceManager   = new LazyInjection<IResourceManager>();
        private LazyInjection<IHomeThreadHelper>    _homeThreadHelper  = new LazyInjection<IHomeThreadHelper>();
    
        private HeroPortraitInfoMenu _heroInfoMenu;
        /// <summary>
        /// Format string read from _playerProgressText's text in Awake, or on the first
        /// setPlayerProgress call if it is still empty; used when withTemplate is true.
        /// </summary>
        private string               _playerProgressTemplate;
        /// <summary>
        /// Set by setWaitForActivateVisible so Awake does not hide the wait label when the setter
        /// ran before Awake.
        /// </summary>
        private bool                 _isWaitSet;
    
        public MonoBehaviour        monoBehaviour => this;
        /// <summary>
        /// Stays null until lockMe first runs; after that lockMe reuses the same container.
        /// </summary>
        public LockableContainer    locker { get; private set; }

        /// <summary>
        /// Both reward panels are cleared before refilling, so a hidden reward never keeps old
        /// values. The whole reward block is skipped unless both panels are assigned, while the two
        /// fail descriptions are toggled on their own. clanReward and playerReward are both shown
        /// as clan points, and only the share panel tints its extra text with ColorAction.
        /// </summary>
        public void setRewards(bool clanRewardVisible, bool clanShareRewardVisible, bool isFailDescription, int clanReward, int playerReward)
        {
            if (_clanReward != null && _clanShareReward != null)
            {
                _clanReward.clear();
                _clanShareReward.clear();

                if (clanRewardVisible)
                    _clanReward.setRewards(new RecompenseHelper { clan_points = clanReward }, null);

                if (clanShareRewardVisible)
                    _clanShareReward.setRewards(new RecompenseHelper { clan_points = playerReward }, item => item.additionalTextColor = GUIConstant.ColorAction);
                
                _clanRewardText.SetActive(clanRewardVisible);
                _clanShareRewardText.SetActive(clanShareRewardVisible);
            }


            if (_failDescription1 != null)
            {
                _failDescription1.SetActive(isFailDescription);
            }

            if (_failDescription2 != null)
            {
                _failDescription2.SetActive(isFailDescription);
            }
        }

        /// <summary>
        /// A null or empty array hides the list instead of showing an empty one; otherwise the
        /// array is copied into a new list for the view model, and each row is set up by the
        /// onSetData handler added in Awake.
        /// </summary>
        public void setEnemies(GOHero[] enemies)
        {
            if (_enemiesList == null)
                return;

            if (enemies == null || enemies.Length == 0)
            {
                _enemiesList.gameObject.SetActive(false);
                return;
            }

		    _enemiesList.viewModel = new ItemsListViewModel<GOHero>(new List<GOHero>(enemies));
            _enemiesList.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Virtual so that BossViewItem can also toggle its show button from the same flags.
        /// </summary>
        public virtual void updateButtons(bool fightButton, bool activateButton, bool claimButton, bool continueButton)
        {
            _fightButton.gameObject    .SetActive(fightButton);
            _activateButton.gameObject .SetActive(activateButton);
            _claimButton.gameObject    .SetActive(claimButton);

            _continueButton.gameObject .SetActive(continueButton);
        }

        /// <summary>
        /// Returns at once; the bar and text change one frame later, when the coroutine runs.
        /// </summary>
        public void setProgress(int current, int max, int player)
        {
            _homeThreadHelper.instance.executeCoroutine(waitAndSetProgress(current, max, player));
        }

        private IEnumerator waitAndSetProgress(int current, int max, int player)
        {
            // Waits one frame before the fill rect's width is read below.
            yield return null;

            // current is capped at max and the player's share is taken out; e.g. current 70, max
            // 100, player 20 gives value 50 and playerValue 20, and current 130 gives value 80 and
            // playerValue 20. If player exceeds current, value is 0.
            var value      = Math.Max(Mathf.Min(current, max) - player, 0);
            var playerValue = Mathf.Min(player, max - value);

            _progress.maxValue = max;
            _progress.value = value;

            var sizeProgressAdditional = _progressAdditional.rectTransform.sizeDelta;
            // Takes the slider's first child as the fill area; the extra bar's width is that width
            // times playerValue over max, e.g. 300 × 20 / 100 = 60.
            var  progressFill = _progress.transform.GetChild(0).GetComponent<RectTransform>();

            sizeProgressAdditional.x = progressFill.rect.width * playerValue / max;
            _progressAdditional.rectTransform.sizeDelta = sizeProgressAdditional;

            // The text shows the uncapped current value against max, followed by the points label.
            _progressText.text = string.Format(_localized.localized("dialog/event/count"),
                    current, string.Format("{0} {1}", max,
                        _localized.localized(BossPointsLoc)));
        }

        /// <summary>
        /// Picks the captured template when withTemplate is true, else the statistic key, and fills
        /// its {0} with the value followed by the points label.
        /// </summary>
        public void setPlayerProgress(int value, bool withTemplate, int attackCount)
        {
            if (string.IsNullOrEmpty(_playerProgressTemplate))
                _playerProgressTemplate = _playerProgressText.text;

            _playerProgressText.text = string.Format(withTemplate ? _playerProgressTemplate : _localized.localized("dialog/boss/statistic/progress_points"),
                string.Format("{0} {1}", value, _localized.localized(BossPointsLoc)));
        }

        public void progressVisible(bool isGeneralProgressVisible, bool isPlayerProgressVisible)
        {
            _progressContainer.gameObject.SetActive(isGeneralProgressVisible);
            _progress.gameObject.SetActive(isGeneralProgressVisible);

            _playerProgressText.gameObject.SetActive(isPlayerProgressVisible);
        }

        /// <summary>
        /// A positive value starts a GUI timer on _timerText that is shown with formatTimeLong;
        /// zero or less removes any timer on that text and hides it.
        /// </summary>
        public void setTimer(long cooldownStop)
        {
            if (cooldownStop > 0)
            {
                _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(
                    GUITimerSettings.fromDuration(_timerText, cooldownStop)
                        .apply(TimeFormatter.formatTimeLong));
            }
            else
            {
                _guiTimer.instance.tryRemoveTimer(_timerText);
                _timerText.gameObject.SetActive(false);
            }
        }

        public void setWaitForActivateVisible(bool isVisible)
        {
            _waitForActivate.gameObject.SetActive(isVisible);
            _isWaitSet = true;
        }

        public void setRaidDuration(int duration)
        {
            // Fills the activate text with the duration written in verbose form and in upper case.
            _activateText.text = string.Format(_localized.localized("dialog/event/button/activate"), TimeFormatter.formatTimeVerbose(duration, true).ToUpper());
        }

        /// <summary>
        /// The boss sprite comes from the "Bosses" bundle under bossName, and the title and region
        /// texts come from keys built from bossName and regionName. The title background is resized
        /// only after the new name is set.
        /// </summary>
        public void setBoss(string bossName, string regionName, bool isSubstring)
        {
            if (_bossImage != null)
                _bossImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Bosses", bossName);
            var name = _localized.localized(string.Format("dialog/boss/title/{0}", bossName));

            _battleName.text = name;
            
            if (_titleBackRect != null && _battleName != null)
                GUIUtils.updateTitleSize(_titleBackRect, _battleName);

            if (_regionName != null)
                _regionName.text = _localized.localized(string.Format("dialog/region_info/sc_{0}/name", regionName));
        }

        public event Action onAttack;
        public event Action onActivate;
        public event Action onClaim;
        public event Action onStat;

        /// <summary>
        /// The slider background and its fill get the same color; only the extra player bar uses
        /// colorAdditional.
        /// </summary>
        public void setProgressColor(Color color, Color colorAdditional)
        {
            var background = _progress.GetComponent<Image>();
            if (background != null)
            {
                background.color = color;
            }

            var mainProgress = _progress.fillRect.GetComponent<Image>();
            if (mainProgress != null)
            {
                mainProgress.color = color;
            }

            if (_progressAdditional != null)
            {
                _progressAdditional.color = colorAdditional;
            }
        }

        public void setBackColor(Color color)
        {
            if (_frameImage != null)
            {
                _frameImage.color = color;
            }

            if (_titleBack != null)
                GUIUtils.updateTitleColor(_titleBack, color);
        }

        /// <summary>
        /// A duration of 0 hides the timer. Otherwise it is moved to the last sibling, which Unity
        /// UI draws on top of the other siblings, and then shows the remaining time.
        /// </summary>
        public void setCooldownTimer(long cooldownRemainTime, long cooldownDuration)
        {
            if (cooldownDuration == 0)
            {
                _cooldownTimer.hide();
            }
            else
            {
                _cooldownTimer.transform.SetAsLastSibling();
                _cooldownTimer.showRemaining(cooldownRemainTime, cooldownDuration);
            }
        }

        /// <summary>
        /// For LockReason.Temporary the locked image goes to the container and the boss and back
        /// images are faded; for other reasons both are passed as null. The timer text turns
        /// ColorPaltry for every reason, and the lock is placed on the fight button's parent.
        /// </summary>
        public void lockMe(string lockedText, LockReason reason)
        {
            locker = locker ?? new LockableContainer();
            locker.init(reason == LockReason.Temporary && _lockedImage != null ? new [] {_lockedImage} :  null);

            var gameObjectsToFade = new List<Image>();
            if (_bossImage != null)
                gameObjectsToFade.Add(_bossImage);

            if (_backImage != null)
                gameObjectsToFade.Add(_backImage);

            if (_timerText != null)
                _timerText.color = GUIConstant.ColorPaltry;

            locker.lockMe(this, _fightButton.transform.parent, _localized.localized(lockedText), reason == LockReason.Temporary ? gameObjectsToFade.ToArray() : null, reason);
            
            if (reason == LockReason.Temporary)
            {
                // While locked, a click shows the cooldown tooltip, but only if the cooldown timer
                // is active.
                locker.onButtonClicked(() =>
                {
                    if (_cooldownTimer.gameObject.activeSelf)
                        _cooldownTimer.showTooltip();
                });
            }
        }

        public void unlockMe()
        {
            locker.unlockNotNull();
        }

        /// <summary>
        /// Captures the player progress template, sets up enemy rows, and turns button clicks into
        /// events. The continue button raises onClaim, the same event as the claim button. The stat
        /// button is optional.
        /// </summary>
        protected virtual void Awake()
        {
            _playerProgressTemplate = _playerProgressText.text;

            if (_enemiesList != null)
            {
                _enemiesList.onSetData += (data, go) =>
				{
					var portrait = go.GetComponent<HeroPortrait>();
					portrait.initFromCast(data);

					// One info menu is loaded from the first portrait and then shared by every
					// later row.
					_heroInfoMenu = _heroInfoMenu ?? HeroPortraitInfoMenu.load(portrait);
					HeroPortraitInfoMenu.append(portrait, _heroInfoMenu);
                };
            }

            _fightButton.onClick.AddListener(() =>
            {
                if (onAttack != null)
                    onAttack();
            });
            _activateButton.onClick.AddListener(() =>
            {
                if (onActivate != null)
                    onActivate();
            });
            _claimButton.onClick.AddListener(() =>
            {
                if (onClaim != null)
                    onClaim();
            });
            _continueButton.onClick.AddListener(() =>
            {
                if (onClaim != null)
                    onClaim();
            });
            if (_statButton != null)
            {
                _statButton.onClick.AddListener(() =>
                {
                    if (onStat != null)
                        onStat();
                });
            }

            // Hides the wait label unless setWaitForActivateVisible already ran before Awake.
            if (!_isWaitSet)
                _waitForActivate.gameObject.SetActive(false);

            _cooldownTimer.showBack(GUIConstant.ColorCooldown);
        }
    }
}
