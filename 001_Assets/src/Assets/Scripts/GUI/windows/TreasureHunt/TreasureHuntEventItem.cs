/*
 * Renders one treasure-hunt event card in a carousel: power, level badge, a row of episode battle
 * items, a turns slider, rewards and footers. Init reads the computed view state once and drives
 * every widget from it, reusing pooled battle items between calls. SetEnvironment wires the fight
 * and select buttons to the owner's callbacks, with select going through a confirmation dialog
 * held in a static field shared by all cards. A tooltip key in the view state locks the card over
 * its buttons and grays it out.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Requirements;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.TreasureHunt {
    public class TreasureHuntEventItem : GUIView, ICarouselItem<TreasureHuntEventElementInfo>, ILockableView {
        [SerializeField]
        private TMPro.TextMeshProUGUI _nameText;
        [SerializeField]
        private RectTransform headRect;
        [SerializeField]
        private RewardPanel _rewards;
        [SerializeField]
        Button _btnFight;
        [SerializeField]
        Button _btnSelect;
        [SerializeField]
        GameObject _completeFooter;
        [SerializeField]
        GameObject _turnsOutFooter;
        [SerializeField]
        Button _hideShowPartiesBtn;
        [SerializeField]
        Text _hideShowPartiesBtnText;
        [SerializeField]
        TreasureHuntBattleItem _battleItemPrefab;
        [SerializeField]
        Slider _progressSlider;
        [SerializeField]
        Text _progressText;
        [SerializeField]
        GameObject _progressCompleteIcon;
        [SerializeField]
        Button _progressTooltipButton;
        [SerializeField]
        Image _headIcon;
        [SerializeField]
        UnityEngine.UI.Text _level;
        [SerializeField]
        List<Sprite> _headIcons;
        [SerializeField] Grayscaler _grayscaler;
        List<TreasureHuntBattleItem> _episodesItems = new List<TreasureHuntBattleItem>();
        TreasureHuntWindow _owner = null;

        protected override void Awake() {
            base.Awake();

            // Clearing first leaves this handler as the only one; it shows a reward_stat tooltip
            // with the turns_count key, anchored to the slider.
            _progressTooltipButton.onClick.RemoveAllListeners();
            _progressTooltipButton.onClick.AddListener(()=>{
                Tooltip.Settings settings = new Tooltip.Settings(Tooltip.Type.reward_stat, "turns_count",_progressSlider.gameObject);
                var tooltip = guiLoader.instance.loadPanel<Tooltip>(_progressSlider.transform);
                tooltip.show(settings);
            });

            _hideShowPartiesBtn.onClick.RemoveAllListeners();
            _hideShowPartiesBtn.onClick.AddListener(onHideShowPartiesClick);
        }

        protected override void OnDestroy() {
            // msgBox is static, so destroying any card closes a confirmation dialog opened from
            // any card.
            if(msgBox != null) {
                msgBox.close();
                msgBox = null;
            }
        }

        public void Dispose() {
        }

        public TreasureHuntEventElementInfo Data {
            get;
            set;
        }

        public RectTransform Rect {
            get { return transform as RectTransform; }
        }

        public void Init(TreasureHuntEventElementInfo data) {
            Data = data;

            // Read once, because each access to viewInfo builds a new object.
            var viewInfo = Data.viewInfo;

            int power = RequirementsHelper.totalHeroWeightSimple(Data.wrapper.template.reqs);
            _nameText.text = GUIUtils.formatNumber(power, false);
            if (headRect != null) {
                GUIUtils.updateTitleSize(headRect, _nameText);
            }
            var level = Data.wrapper.template.level;
            _level.text = level.ToString();
            // (level-1)/10 is integer division done before the cast, so the ceiling changes
            // nothing: levels 1-10 give 0, 11-20 give 1, 25 gives 2; the modulo wraps past the
            // last sprite.
            var iconIndex = Mathf.CeilToInt((float)((level-1)/10));

            _headIcon.sprite = _headIcons[iconIndex % _headIcons.Count];
            var lastIndex = 0;
            var wrapper = Data.wrapper.missionWrapper;
            if (wrapper != null) {
                // Episode keys are ordered by the default string comparison, so the order is
                // textual, not numeric.
                var episodes = new List<string>(wrapper.missionTemplate.episodes.Keys);
                episodes.Sort();

                var newBattle = false;
                if (episodes != null)
                    for (int i = 0; i < episodes.Count; i++) {
                        lastIndex = i + 1;
                        // An event marked done counts every episode as done; otherwise the
                        // mission's finished list decides.
                        var isDone = viewInfo.isDone;
                        if (!isDone && wrapper.mission != null && wrapper.mission.finished_episodes != null)
                            isDone = wrapper.mission.finished_episodes.Contains(episodes[i]);
                        TreasureHuntBattleItem item;
                        // Pooled items are reused by index and the pool only grows; surplus items
                        // are hidden after the loop.
                        if (_episodesItems.Count > i)
                            item = _episodesItems[i];
                        else {
                            item = GUIUtils.dupe(_battleItemPrefab);
                            _episodesItems.Add(item);
                        }

                        // True for the first episode if unfinished and for any unfinished episode
                        // right after a finished one: with ep1 of three finished, only ep2 can
                        // show a fight button or turns-out mark.
                        var isLastEvent = !isDone && (newBattle || i == 0);
                        item.gameObject.SetActive(true);
                        item.init(i, wrapper, episodes[i], viewInfo.isFightButtonActive && isLastEvent, isDone, viewInfo.isTurnsOut && isLastEvent);

                        newBattle = isDone;
                    }
            }

            for (int i = lastIndex; i < _episodesItems.Count; i++)
                _episodesItems[i].gameObject.SetActive(false);

            _progressSlider.maxValue = viewInfo.max_turn_count;
            // The slider shows remaining turns: limit 5 with 2 used gives value 3 and text "3/5";
            // with none used the text is just "5".
            var value = viewInfo.max_turn_count - viewInfo.turn_count;
            _progressSlider.value = value;
            if (viewInfo.isTurnsOut)
                localization.translate(viewInfo.lockStatus.ToString().ToLower(), _progressText);
            else
                _progressText.text = viewInfo.turn_count == 0 ? viewInfo.max_turn_count.ToString() : string.Format("{0}/{1}", value, viewInfo.max_turn_count);

            _progressCompleteIcon.SetActive(viewInfo.isDone);
            _progressText.gameObject.SetActive(!viewInfo.isDone);

            _rewards.setRewards(BonusesHelper.addBonuses(Data.wrapper.template.rewards), null);
            _rewards.setDone(viewInfo.isDone);

            _btnFight.gameObject.SetActive(viewInfo.isFightButtonActive);
            _completeFooter.SetActive(viewInfo.isDone);
            _turnsOutFooter.SetActive(viewInfo.isTurnsOut);
            // Reads the activeSelf flags set just above, so select shows only when no fight button
            // and neither footer is shown.
            _btnSelect.gameObject.SetActive(!_btnFight.gameObject.activeSelf && !_completeFooter.activeSelf && !_turnsOutFooter.activeSelf);

            updateHideShowParties();
            // A tooltip key comes only from the AlreadyChoosed or Requarements statuses; without
            // one the card is unlocked, which also turns grayscale off.
            var tooltip = viewInfo.getToolTip();
            if (!string.IsNullOrEmpty(tooltip))
                lockMe(tooltip);
            else
                unlockMe();

            // Runs after unlockMe, which turns grayscale off, so a turns-out card stays gray.
            if (viewInfo.isTurnsOut && _grayscaler != null)
                _grayscaler.setGrayscaleMode(true, true, true);
        }

        /// <summary>
        /// Replaces earlier fight and select listeners, so calling it again on a reused card does
        /// not stack handlers.
        /// </summary>
        public void SetEnvironment(TreasureHuntWindow owner, Action<TreasureHuntEventItem> onFightButtonClick, Action<TreasureHuntEventItem> onSelectButtonClick) {
            _owner = owner;

            _btnFight.onClick.RemoveAllListeners();
            _btnFight.onClick.AddListener(() => {
                if(onFightButtonClick != null)
                    onFightButtonClick(this);
            });

            _btnSelect.onClick.RemoveAllListeners();
            _btnSelect.onClick.AddListener(() => {
                // The static msgBox blocks a second confirmation dialog from any card while one is
                // open.
                if(msgBox != null)
                    return;

                MessageBoxWindow.Params p = new MessageBoxWindow.Params() {
                    titleType = MessageBoxWindow.TitleType.message,
                    descriptionLocale = "dialog/message/description/treasure_hunt_select_warning",
                    buttonType = MessageBoxWindow.ButtonsType.OkCancel
                };
                // The select callback goes to the dialog instead of being called here, so
                // selection proceeds only through the dialog.
                msgBox = SimpleWarningWindow.show(p, delegate() {
                    if(onSelectButtonClick != null)
                        onSelectButtonClick(this);
                });
                msgBox.onClosed += delegate(IGUIView win) {
                    msgBox = null;
                };
            });
        }

        public void Clear() {
            unlockMe();
            _showParties = false;
        }

        void clearItems() {
            for (int i = 0; i < _episodesItems.Count; i++)
                _episodesItems[i].gameObject.SetActive(false);
        }

        bool _showParties = false;
        void onHideShowPartiesClick() {
            _showParties = !_showParties;
            updateHideShowParties();
        }

        /// <summary>
        /// Applies the mode to every pooled item, hidden ones included, and snaps the battle items'
        /// container back to its origin.
        /// </summary>
        void updateHideShowParties() {
            localization.translate(_showParties ? "hide" : "show", _hideShowPartiesBtnText);
            for(int i = 0; i < _episodesItems.Count; ++i)
                _episodesItems[i].setFullMode(_showParties);
            _battleItemPrefab.transform.parent.gameObject.RectTransform().anchoredPosition = Vector2.zero;
        }

        public LockableContainer locker { get; private set; }

        /// <summary>
        /// Locks only if a fight or select button is visible, reusing that button's localized label
        /// as the locked text; grayscale is applied either way.
        /// </summary>
        private void lockMe(string tooltip) {
            if (_btnFight.gameObject.activeSelf || _btnSelect.gameObject.activeSelf) {
                Text label =  (_btnFight.gameObject.activeSelf ? _btnFight : _btnSelect).GetComponentInChildren<Text>();
                var lockedText = localization.localized(label);
                lockMe(lockedText, LockReason.Requirement);
                if (!string.IsNullOrEmpty(tooltip)) {
                    locker.onButtonClicked(() => {
                        Tooltip.show(tooltip, locker.lockButton);
                    });
                }
            }

            if (_grayscaler != null)
                _grayscaler.setGrayscaleMode(true, true, true);
        }

        static IGUIView msgBox;

        /// <summary>
        /// The locker is created once and reused; each call re-inits it over both buttons and locks
        /// on the fight button's parent.
        /// </summary>
        public void lockMe(string lockedText, LockReason reason) {
            locker = locker ?? new LockableContainer();
            locker.init(new GameObject[] {  }, new GameObject[] { _btnFight.gameObject, _btnSelect.gameObject });
            locker.lockMe(this, _btnFight.transform.parent, lockedText, reason: reason);
        }

        public void unlockMe() {
            // Leaves the locker alone if the card was never locked; grayscale is turned off
            // regardless.
            if (locker != null)
                locker.unlockNotNull();
            if (_grayscaler != null)
                _grayscaler.setGrayscaleMode(false, true, false);
        }
    }
}
