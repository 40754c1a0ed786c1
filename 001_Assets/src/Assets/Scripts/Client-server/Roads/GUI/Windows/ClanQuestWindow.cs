/*
 * Dialog that shows a clan quest: its title, description, image, stage progress, timer, rewards
 * and the event member ranking. The owning code pushes data in through the public setters. setData
 * must come before setProgress, because setProgress localizes the goal title that setData stores.
 * Awake wires up the buttons and tabs, shows league info, and starts the window in its loading
 * state. changeLoading(false) reveals the content.
 */
using System;
using Game.Auxiliary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameGUI.Windows.Chat;
using Common;

namespace GameGUI.Windows
{
    public class ClanQuestWindow : GUIDialog
    {
        /// <summary>
        /// Raised by both the claim and the continue button.
        /// </summary>
        public event Action onClaim;
        /// <summary>
        /// The numeric values are the tab indices that the tab panel reports on selection.
        /// </summary>
        public enum Tabs
        {
            Description = 0,
            Top = 1
        }
        #region Content

        [SerializeField]
        private GameObject _content;

        [SerializeField]
        private TextMeshProUGUI _title;
        [SerializeField]
        private Text _description;

        [SerializeField]
        private RewardPanel _reward;
        [SerializeField]
        private RewardPanel _shareReward;

        [SerializeField]
        private Image _claimButtonImg;
        [SerializeField]
        private Button _claimButton;

        [SerializeField]
        private Image _continueButtonImg;
        [SerializeField]
        private Button _continueButton;

        [SerializeField]
        private Text _stage;
        [SerializeField]
        private Text _progressText;
        [SerializeField]
        private Text _playerProgressText;
        [SerializeField]
        private ClanQuestProgressPart _progressPart;

        [SerializeField]
        private Text _timerText;

        [SerializeField]
        private EventMemberView _members;

        [SerializeField]
        private Image _questImage;

        [SerializeField]
        private GameObject _rewardsContainer;

        [SerializeField]
        private GameObject _firstStageContainer;

        [SerializeField]
        private GameObject _descriptionContainer;

        [SerializeField]
        private GameObject _membersContainer;

        [SerializeField]
        private Image _backImage;
        [SerializeField]
        private Vector3 _normalImagePosition;
        [SerializeField]
        private Vector3 _endImagePosition;
        [SerializeField]
        private RectTransform _titleBackRect;
        [SerializeField]
        private Image _titleBack;

        [SerializeField]
        private GameObject _leagueLogoGO;
        [SerializeField]
        private TextMeshProUGUI _leagueNum;
        [SerializeField]
        private Image _leagueLogo;

        [SerializeField]
        private TabPanel _tabPabel;

        
        #endregion
        #region deps

        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
        private LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();

        #endregion
        /// <summary>
        /// Localization key for the goal unit. setProgress appends it to the goal and contribution
        /// numbers.
        /// </summary>
        private string _goalTitle;
        public void setData(string name, string description, string goalTitle)
        {
            _title.text = _localization.instance.localizedOrKey(name);
            _description.text = _localization.instance.localizedOrKey(description);
            _goalTitle = goalTitle;
            if (_titleBackRect != null && _title != null)
            {
                GUIUtils.updateTitleSize(_titleBackRect, _title);
            }
        }

        /// <summary>
        /// The reward panels show when there is a reward or the event is complete. Otherwise the
        /// first-stage container shows instead. Example: reward 0 with eventComplete false shows
        /// only the first-stage container.
        /// </summary>
        public void setRewards(int reward, int playerReward, bool eventComplete)
        {
            if (reward > 0 || eventComplete)
            {
                _rewardsContainer.gameObject.SetActive(true);
                _firstStageContainer.gameObject.SetActive(false);

                if (eventComplete)
                {
                    // On completion, a zero clan-point amount is still displayed instead of being
                    // hidden.
                    _reward.showZero = true;
                    _reward.showZeroForType = Recompense.clan_points;

                    _shareReward.showZero = true;
                    _shareReward.showZeroForType = Recompense.clan_points;
                }

                // Bonuses are added to the clan reward only. The share reward shows the raw player
                // amount in the action colour.
                _reward.setRewards(Game.BonusesHelper.addBonuses(new RecompenseHelper() { clan_points = reward }));
                _shareReward.setRewards(new RecompenseHelper() { clan_points = playerReward }, null, item => item.additionalTextColor = GUIConstant.ColorAction, true);
            }
            else
            {
                _rewardsContainer.gameObject.SetActive(false);
                _firstStageContainer.gameObject.SetActive(true);
            }
        }

        
        /// <summary>
        /// Rebuilds the horizontal layout that holds the progress parts, so parts added by
        /// dupeProgressPart are positioned.
        /// </summary>
        public void layoutParts()
        {
            var layout = _progressPart.transform.parent.gameObject.GetComponent<HorizontalLayoutGroup>();
            GUIUtils.updateLayout(layout);
        }

        

        public void updateButtons(bool claimButton, bool continueButton)
        {
            _claimButton.gameObject.SetActive(claimButton);
            _continueButton.gameObject.SetActive(continueButton);
        }

        public void updateImagePosition(bool isNormal)
        {
            _questImage.rectTransform.anchoredPosition = isNormal ? _normalImagePosition : _endImagePosition;
        }

        /// <summary>
        /// The max argument of the count text is the formatted max joined to the localized goal
        /// title, and the contribution text uses the same pattern.
        /// </summary>
        public void setProgress(int current, int max, int playerProgress, int stage)
        {
            _stage.text = String.Format(_localization.instance.localizedOrKey("dialog/event/stage"), stage);
            _progressText.text = String.Format(_localization.instance.localizedOrKey("dialog/event/count"), GUIUtils.formatNumber(current), String.Format("{0} {1}", GUIUtils.formatNumber(max), _localization.instance.localizedOrKey(_goalTitle)));
            _playerProgressText.text = String.Format(_localization.instance.localizedOrKey("dialog/event/contribution"), String.Format("{0} {1}", GUIUtils.formatNumber(playerProgress), _localization.instance.localizedOrKey(_goalTitle)));
        }

        /// <summary>
        /// Copies the template progress part and activates the copy. The caller owns the returned
        /// copy.
        /// </summary>
        public ClanQuestProgressPart dupeProgressPart()
        {
            var progress = GUIUtils.dupe(_progressPart);
            progress.gameObject.SetActive(true);
            return progress;
        }

        /// <summary>
        /// A positive cooldownStop starts a live timer, passed to GUITimerSettings.fromDuration,
        /// with a localized progress label. Zero or less removes any timer on the text and hides
        /// it.
        /// </summary>
        public void setTimer(long cooldownStop)
        {
            if (cooldownStop > 0)
            {
                _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timerText, cooldownStop)
                    .apply(time => string.Format(TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey("dialog/pvp_building/progress"), Common.TimeFormatter.formatTimeLong(time))));
            }
            else
            {
                _guiTimer.instance.tryRemoveTimer(_timerText);
                _timerText.gameObject.SetActive(false);
            }
        }

        public void setMembers(System.Collections.Generic.List<EventMemberInfo> eventMembers)
        {
            _members.addProfileView();
            _members.setDataSource(eventMembers);
        }

        public void setQuestImage(string questName)
        {
            _questImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "ClanQuest", questName);
        }

        public void setBackColor(Color backColor)
        {
            _backImage.color = backColor;
            if (_titleBack != null)
            {
                GUIUtils.updateTitleColor(_titleBack, backColor);
            }
        }

        /// <summary>
        /// Content is hidden while loading is active and shown again when loading ends.
        /// </summary>
        public void changeLoading(bool value)
        {
            loadingActive = value;

            _content.SetActive(!value);
        }

        protected override void Awake()
        {
            base.Awake();
            // The button sprite switches to locked before the handler runs, and only when a
            // handler is subscribed.
            _claimButton.onClick.AddListener(() =>
            {
                if (onClaim != null)
                {
                    _claimButtonImg.sprite = GUIConstant.ButtonLocked;
                    onClaim();
                }
            });
            _continueButton.onClick.AddListener(() =>
            {
                if (onClaim != null)
                {
                    _continueButtonImg.sprite = GUIConstant.ButtonLocked;
                    onClaim();
                }
            });

            _tabPabel.init<Tabs>();
            _tabPabel.onSelected += (tab) => 
            {
                _descriptionContainer.gameObject.SetActive(tab == (int)Tabs.Description);
                // Any tab other than Description shows the member list.
                _membersContainer.gameObject.SetActive(!(tab == (int)Tabs.Description));
            };
            // The description tab is selected by default.
            _tabPabel.current = (int)Tabs.Description;

            setLeagueInfo();

            changeLoading(true);
        }

        /// <summary>
        /// The league logo is hidden when the player has no league info.
        /// </summary>
        private void setLeagueInfo()
        {
            var info = ClanGOHelper.getMyLeagueInfo();
            if (info == null)
            {
                _leagueLogoGO.SetActive(false);
                return;
            }

            // The index is shown one-based: ind 0 is displayed as "1".
            _leagueNum.text = (info.ind + 1).ToString();
            _leagueLogo.color = GUIUtils.hexToColor(info.color);
        }
    }
}
