/*
 * Dialog implementing IWeeklyView; most members are setters that push a value into one UI element.
 * A hidden template WeeklyDay is copied by createDay for each strip cell. clearDays destroys every
 * sibling of the template but keeps the template itself. Awake binds enemy list entries to hero
 * portraits, with an info menu only after the tutorial is finished, and forwards fight button
 * clicks to the onAttack event. lockMe and unlockMe delegate to a LockableContainer created on
 * first lock.
 */
using System.Collections.Generic;
using System;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Widgets;
using Game;
using Game.Auxiliary;
using Game.Quest;
using Data.GameObjects;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class WeeklyWindow : GUIDialog, IWeeklyView
    {
        [SerializeField] private Text _missionName;
        [SerializeField] private Image _missionLocked;
        [SerializeField] private TextMeshProUGUI _dayName;
        [SerializeField] private Image _currentDayBackground;
        [SerializeField] private TextMeshProUGUI _currentDayTitle;
        [SerializeField] private TextMeshProUGUI _currentDayDescription;
        [SerializeField] private ItemsListView _enemiesList;
        [SerializeField] private WeeklyDay _weeklyDay;
        [SerializeField] private TextMeshProUGUI _rewardTitleText;
        [SerializeField] private RewardPanel _rewardPanel;
        [SerializeField] private Image _dayImage;
        [SerializeField] private Button _fightButton;

        [SerializeField] private float dayDescriptionFullHeight;

        private HeroPortraitInfoMenu _heroInfoMenu;


        protected override void Awake()
        {
            base.Awake();

            // The tutorial flag is read once here; the list binding below keeps using this value.
            bool tutorialFinished = TheGame.ioc.getClass<IPlayerState>().state
                .getGlobalFlag(GlobalFlags.tutorial_finished);

            _enemiesList.onSetData += (data, go) =>
            {
                HeroPortrait portrait = go.GetComponent<HeroPortrait>();
                portrait.initFromCast(data, HeroPortrait.HeroPortraitSize.Small);
                if (tutorialFinished)
                {
                    // One info menu is loaded lazily for the first portrait and then shared by
                    // every portrait.
                    _heroInfoMenu = _heroInfoMenu ?? HeroPortraitInfoMenu.load(portrait);
                    HeroPortraitInfoMenu.append(portrait, _heroInfoMenu);
                }
                else
                {
                    // Before the tutorial is finished, portraits get no info menu and cannot be
                    // interacted with.
                    portrait.interactable = false;
                }
            };
            _fightButton.onClick.AddListener(() =>
            {
                // Raises onAttack, which the presenter's playable init subscribes to.
                onAttack();
            });

            // The template stays hidden; only its copies are shown.
            _weeklyDay.gameObject.SetActive(false);
        }

        public event Action onAttack;

        public string title
        {
            set { _missionName.text = value; }
        }

        public string day
        {
            set { _dayName.text = value; }
        }

        public Color dayColor
        {
            set { _dayName.color = value; }
        }

        public string currentDayTitle
        {
            set { _currentDayTitle.text = value; }
        }

        public string currentDayDescriptionState
        {
            set { localization.translate(value, _currentDayDescription); }
        }

        public Color currentDayColor
        {
            set { _currentDayBackground.color = value; }
        }

        public Sprite currentDayImage
        {
            set { _dayImage.sprite = value; }
        }

        public bool attackButtonActive
        {
            set { _fightButton.gameObject.SetActive(value); }
        }

        public LockableContainer locker
        {
            get;
            private set;
        }

        public void setEnemies(GOHero[] enemies)
        {
            // A null or empty array hides the enemy list instead of binding an empty model.
            if (enemies == null || enemies.Length == 0)
            {
                _enemiesList.gameObject.SetActive(false);
                return;
            }
            // The array is copied into a new list for the view model.
            _enemiesList.viewModel = new ItemsListViewModel<GOHero>(new List<GOHero>(enemies));
            _enemiesList.gameObject.SetActive(true);
        }

        public void setCurrentDayIndex(int index, bool completed)
        {
            // The material's "_MaskPosition" gets 100 when the day is completed, otherwise the
            // index itself (-1 from the locked path).
            _currentDayBackground.material.SetFloat("_MaskPosition", completed ? 100 : index);
        }

        public void clearDays()
        {
            // The predicate spares the template, so createDay still has something to copy after a
            // clear.
            Platform.SceneUtils.destroyChildren(_weeklyDay.transform.parent, true, go => go != _weeklyDay.gameObject);
        }

        public WeeklyDay createDay()
        {
            WeeklyDay day = GUIUtils.dupe(_weeklyDay);
            // Activated explicitly because the template it copies is inactive.
            day.gameObject.SetActive(true);
            return day;
        }

        public void toggleReward(bool show)
        {
            _rewardTitleText.gameObject.SetActive(show);
            _rewardPanel.gameObject.SetActive(show);
        }

        public void setReward(string rewardTitle, RecompenseHelper reward, RecompenseHelper rewardAdditional)
        {
            // rewardTitle is a localization key ("today" or "sunday" from the presenter, null when
            // locked).
            localization.translate(_rewardTitleText, rewardTitle);
            _rewardPanel.setRewards(BonusesHelper.addBonuses(reward, false), BonusesHelper.addBonuses(rewardAdditional, false), item =>
            {
                // Items from the additional reward list get their extra text coloured with
                // ColorAction.
                item.additionalTextColor = GUIConstant.ColorAction;    
            }, true);
        }

        public void hideDayTitle()
        {
            _currentDayTitle.gameObject.SetActive(false);
            
            // sizeDelta is a Vector2 struct, so the height is changed on a copy that is then
            // assigned back.
            Vector2 dayDescriptionSizeDelta = _currentDayDescription.rectTransform.sizeDelta;
            dayDescriptionSizeDelta.y = dayDescriptionFullHeight;
            _currentDayDescription.rectTransform.sizeDelta = dayDescriptionSizeDelta;
        }

        public void lockMe(string lockedText, LockReason reason)
        {
            // The container is reused if lockMe is called again.
            locker = locker ?? new LockableContainer();
            // The first array holds the lock image; the second holds the description, fight button
            // and reward title.
            locker.init
            (
                new[] { _missionLocked.gameObject },
                new[] { _currentDayDescription.gameObject, _fightButton.gameObject, _rewardTitleText.gameObject }
            );
            locker.lockMe(this, _fightButton.transform.parent, lockedText, new[] { _dayImage }, reason);
            
            // The lock button is stretched to fill its parent.
            GUIUtils.fillParent(locker.lockButton.GetComponent<RectTransform>());
        }

        public void unlockMe()
        {
            // locker is only set by lockMe, so unlockMe relies on lockMe having run first.
            locker.unlockNotNull();
        }
    }
}
