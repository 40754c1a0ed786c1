/*
 * IEncounterView is the set of calls the presenter makes on the window; EncounterWindow implements
 * it on a gameplay window, with setters that push text, enemies, progress, rewards and a cooldown
 * timer into serialized UI parts. Awake reads the tutorial flag once: before the tutorial is
 * finished the close button is hidden and enemy portraits are not interactive, and after it every
 * portrait gets one shared info menu. The fight button disables itself and then raises onAttack.
 * Locking uses a LockableContainer, built on the first lock over the locked marker and the fight
 * button, and reused after that.
 */
using System.Collections.Generic;
using System;
using Core;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Mission;
using Game.Quest;
using GameGUI;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowSpecialized = Interfaces.GameGUI.WindowSpecialized;


public interface IEncounterView : IGUIDialog
{
    event Action onAttack;
    string title { set; }
    string description {set;}
    bool fightButtonActive {set;}
    void setProgress(Progress progress);
    void setRewards(RecompenseHelper rewards);
    void setEnemies(GOHero[] enemies);
    void setCooldownTimer(long cooldownRemainTime, int cooldownDuration);
    void setHardModeView();
}

namespace GameGUI.Windows
{
    public class EncounterWindow : GameplayWindow, IEncounterView, ILockableView
    {
        public event Action onAttack;

        public LockableContainer locker { get; private set; }

        [SerializeField]
        private Image _background;
        [SerializeField]
        private Color _hardModeBackGroundColorGradient;
        [SerializeField]
        private GameObject _divider;
        [SerializeField]
        private GameObject _hardModeDivider;
        [SerializeField]
        private TextMeshProUGUI _missionName;
        [SerializeField]
        private GameObject _missionLocked;
        [SerializeField]
        private Text missionDescription;
        [SerializeField]
        private ItemsListView enemiesList;
        [SerializeField]
        private GameObject _rewardsText;
        [SerializeField]
        private RewardPanel _rewardPanel;
        [SerializeField]
        private Button fightButton;
        [SerializeField]
        private GameObject _encounterProgressText;
        [SerializeField]
        private TimerRound _cooldownTimer;

        private ProgressPanelEncounter _progressEncounter;
        private HeroPortraitInfoMenu _heroInfoMenu;

        public string title {
            set { _missionName.text = value; }
        }

        public string description {
            set { missionDescription.text = value; }
        }

        public bool fightButtonActive {
            set { fightButton.gameObject.SetActive(value); }
        }

        protected override void Awake() {
            base.Awake();
            var tutorialFinished = TheGame.ioc.getClass<IPlayerState>().state.getGlobalFlag(GlobalFlags.tutorial_finished);
            _closeButton.gameObject.SetActive(tutorialFinished);

            // Runs for each enemy list item. The info menu is loaded from the first portrait and
            // reused for all later ones, so only one menu instance exists per window.
            enemiesList.onSetData += (data, go) => {
                var visual = go.GetComponent<HeroPortrait>();
                visual.initFromCast(data, HeroPortrait.HeroPortraitSize.Medium);
                if(tutorialFinished) {
                    _heroInfoMenu = _heroInfoMenu ?? HeroPortraitInfoMenu.load(visual);
                    HeroPortraitInfoMenu.append(visual, _heroInfoMenu);
                } else {
                    visual.interactable = false;
                }
            };
            
            fightButton.onClick.AddListener(() => {
                // Disabled before raising onAttack, so repeated clicks while the window closes
                // cannot start a second attack.
                fightButton.interactable = false;
                onAttack();
            });
            
            _cooldownTimer.showBack(GUIConstant.ColorCooldown);
        }
        
        public void setProgress(Progress progress) {
            // The field is passed by ref so load can store the panel it places under the progress
            // text's transform.
            ProgressPanelEncounter.load(_encounterProgressText.transform, ref _progressEncounter);
            if (progress != null) {
                _progressEncounter.gameObject.SetActive(true);
                _progressEncounter.show(progress.max, progress.current);
            } else {
                // With null progress, both the text holder and the panel are hidden; the progress
                // branch activates only the panel and does not reactivate the text holder.
                _encounterProgressText.SetActive(false);
                _progressEncounter.gameObject.SetActive(false);
            }
        }

        public void setRewards(RecompenseHelper rewards) {
            var rewardInfo = RecompenseHelperInfo.getInfo(rewards);
            // The rewards label is hidden for an empty reward, but the panel is still given the
            // rewards.
            _rewardsText.gameObject.SetActive(!rewardInfo.isEmpty);
            _rewardPanel.setRewards(rewards); 
        }

        public void setEnemies(GOHero[] enemies) {
            if (enemies == null ||enemies.Length == 0) {
                enemiesList.gameObject.SetActive(false);
                return;
            }
            // The array is copied into a new list for a fresh view model, so later changes to the
            // caller's array do not reach the list.
            enemiesList.viewModel = new ItemsListViewModel<GOHero>(new List<GOHero>(enemies));
            enemiesList.gameObject.SetActive(true);
        }

        public void setCooldownTimer(long cooldownRemainTime, int cooldownDuration) {
            // A duration of 0 means there is no cooldown; otherwise the timer is moved to the last
            // sibling so Unity UI draws it above the other children.
            if(cooldownDuration == 0) {
                _cooldownTimer.hide();
            } else {
                _cooldownTimer.transform.SetAsLastSibling();
                _cooldownTimer.showRemaining(cooldownRemainTime, cooldownDuration);
            }
        }

        public void setHardModeView() {
            // Switches the window's specialized style and swaps the normal divider for the
            // hard-mode one.
            windowSpecialized = WindowSpecialized.HardMode;
            _divider.SetActive(false);
            _hardModeDivider.SetActive(true);
        }

        public void lockMe(string lockedText, LockReason reason) {
            // Created on the first lock only; later calls reuse the same container.
            if (locker == null) {
                locker = new LockableContainer();
                locker.init(new []{_missionLocked}, new []{fightButton.gameObject});
            }
            locker.lockMe(this, fightButton.transform.parent, lockedText, null, reason);
            locker.onButtonClicked(() => {
                // On the Locked state the timer was hidden by init, so a click on the lock shows
                // the tooltip only during a cooldown.
                if (_cooldownTimer.gameObject.activeSelf) {
                    _cooldownTimer.showTooltip();
                }
            });
        }

        public void unlockMe() {
            locker.unlockNotNull();
        }
    }
}
