/*
 * Presents the faction event dialog: one tab per milestone, goal items for the selected tab, three
 * reward slots and a countdown. A presenter drives it through IFactionEventView: init builds tabs
 * and picks a starting tab, updateInfo and updateRewardsState refresh it, and the window raises
 * onClaim, onBuy or onBuyReal when a slot is used. _data.milestones and _data.rewards are indexed
 * by the current tab, and _data.milestone is compared with tab indices to choose done, locked and
 * future states. Goal targets are cumulative, so each tab shows the difference from the previous
 * tab's target.
 */
using Common;
using Data.GameObjects;
using Game;
using Game.FactionEvent;
using Game.Store;
using GameGUI.Notification;
using GameGUI.Widgets;
using StringInject;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventWindow : GUIDialog, IFactionEventView
    {
        [SerializeField] private GameObject _factionContent;
        [SerializeField] private Text _title;
        [SerializeField] private TabPanel _tabPanel;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private FactionEventGoalItem _goalItemPrefab;
        [SerializeField] private VerticalLayoutGroup _contentGroup;
        [SerializeField] private Text _timerText;
        /// <summary>
        /// Needs at least three entries: index 0 is the free claim slot, 1 the premium-currency
        /// offer, 2 the real-money offer.
        /// </summary>
        [SerializeField] private List<FactionEventRewardOfferItem> _factionEventRewardOfferItems;

        public event System.Action onClaim;
        public event System.Action onBuy;
        public event System.Action<string> onBuyReal;

        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        private int _currentTab;
        private Dictionary<string, FactionEventGoalItem> _goalItems = new Dictionary<string, FactionEventGoalItem>();
        private FactionEventInfoWrapper _data;
        /// <summary>
        /// All rewards count as unavailable until updateRewardsState supplies real flags.
        /// </summary>
        private FactionEventRewardState _rewardsState = new FactionEventRewardState(false, false, false);

        private FactionEventRewardOfferItem _claimButton { get { return _factionEventRewardOfferItems[0]; } }
        private FactionEventRewardOfferItem _premButton { get { return _factionEventRewardOfferItems[1]; } }
        private FactionEventRewardOfferItem _offerButton { get { return _factionEventRewardOfferItems[2]; } }

        public void show(string faction)
        {
            base.show();
            localization.translate(_title, faction);
            if (_topIcon != null)
            {
                // Picks the faction sprite whose name equals the faction; with no match the icon
                // gets no sprite.
                _topIcon.sprite = GUIConstant._FactionSprites.FirstOrDefault(x => x.name == faction);
            }
        }

        public void init(FactionEventInfoWrapper data)
        {
            _data = data;
            // Each slot forwards its button to a different outgoing event.
            _claimButton.setEnvironment(onRewardOfferClaim);
            _premButton.setEnvironment(onRewardOfferBuy);
            _offerButton.setEnvironment(onRewardOfferBuyReal);

            // The tab count follows the settings' milestone list, while initTabs reads
            // _data.milestones per tab, so that list has to be at least as long.
            createTabs(_data.settings.milestones.Count);
            initTabs();

            // Removing before adding keeps a single subscription if init runs more than once.
            _tabPanel.onSelected -= setCurrentTab;
            _tabPanel.onSelected += setCurrentTab;
            // Starts on the tab before the current milestone, clamped to valid tabs; e.g.
            // milestone 0 or 1 opens tab 0, and milestone 9 with 5 tabs opens tab 4.
            _tabPanel.current = Mathf.Min(Mathf.Max(_data.milestone - 1, 0), _data.settings.milestones.Count - 1);
        }

        public void updateTimer(long timeLeft)
        {
            // Any timer already on this text is dropped first so two don't run together; zero or
            // negative time hides the text.
            _guiTimer.instance.tryRemoveTimer(_timerText);
            if (timeLeft > 0)
            {
                _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromStop(_timerText, timeLeft)
                    .apply(time => $"{time.formatTimeLong()}"));
            }
            else
            {
                _timerText.gameObject.SetActive(false);
            }
        }

        public void updateInfo(FactionEventInfoWrapper data)
        {
            _data = data;
            // Tabs, goal values and reward slots are refreshed from the new snapshot in that
            // order.
            updateTabs();
            updateGoalsValue();
            updateRewardOffers();
        }

        public void updateRewardsState(FactionEventRewardState rewardsState)
        {
            _rewardsState = rewardsState;
            updateRewardOffers();
        }

        public void updateLoading(bool isLoading)
        {
            _loading.SetActive(isLoading);
            _factionContent.SetActive(!isLoading);
        }

#region Tabs
        private void createTabs(int count)
        {
            // Titles use one-based keys, e.g. tab 0 reads dialog/faction_event/stage_1/title.
            var tabData = new string[count];
            for (var i = 0; i < count; i++)
                tabData[i] = localization.localized($"dialog/faction_event/stage_{i + 1}/title");
            _tabPanel.init(tabData, null);
        }

        private void initTabs()
        {
            for (var i = 0; i < _tabPanel.count; i++)
            {
                // The cast relies on the panel creating FactionEventTabButton instances; each
                // tab's max is its number of goals.
                var buttonTab = _tabPanel.tabButton(i) as FactionEventTabButton;
                buttonTab.init(i, _data.milestones[i].Count); 
                buttonTab.gameObject.notifyAboutMe(i.ToString(), NotificationType.FactionEventReward);
            }
        }

        private void updateTabs()
        {
            for (var i = 0; i < _tabPanel.count; i++)
            {
                var buttonTab = _tabPanel.tabButton(i) as FactionEventTabButton;
                var goals = _data.milestones[i];
                // Counts the goals in this milestone flagged done.
                var curValue = goals.Count(e => goals[e.Key].done);
                // With milestone m, tab m-1 is Done, earlier tabs Locked, tab m Progress and later
                // tabs Future; e.g. m = 2 gives tab 0 Locked, tab 1 Done, tab 2 Progress, tab 3
                // Future.
                var status = i == _data.milestone - 1
                    ? FactionEventTabButton.Statuses.Done
                    : i < _data.milestone - 1
                        ? FactionEventTabButton.Statuses.Locked
                        : i > _data.milestone
                            ? FactionEventTabButton.Statuses.Future
                            : FactionEventTabButton.Statuses.Progress;
                buttonTab.update(status, curValue);
            }
        }

        private void setCurrentTab(int currentTab)
        {
            _currentTab = currentTab;
            // The scroll content position is reset for the newly selected tab.
            _scrollRect.content.anchoredPosition = Vector2.zero;
            setGoals();
            updateRewardOffers();
        }
#endregion Tabs

#region Goals

        private void setGoals()
        {
            clearGoalItems();

            var goals = _data.milestones[_currentTab];
            var pevGoals = _currentTab > 0 ? _data.milestones[_currentTab - 1] : null;

            // Goals are listed sorted by key.
            var keys = goals.Keys.OrderBy(e => e).ToList();

            // Hero ids come from this tab's settings; a missing tab, key or entry gives an empty
            // id.
            var heroes = _data.settings != null && _data.settings.milestones.Count > _currentTab ? _data.settings.milestones[_currentTab] : null;
            foreach (var key in keys)
            {
                var item = GUIUtils.dupe(_goalItemPrefab);
                item.gameObject.SetActive(true);
                var heroId = heroes != null && heroes.ContainsKey(key) && heroes[key] != null ? heroes[key].hero_id : string.Empty;
                var goal = goals[key].goal;
                // Targets are cumulative, so the shown target is this tab's goal minus the
                // previous tab's; e.g. 30 after 10 shows 20.
                if (pevGoals != null && pevGoals.ContainsKey(key))
                    goal -= pevGoals[key].goal;
                item.init(key, goal, goals[key].reward, _data.faction, heroId);
                _goalItems[key] = item;
            }

            // The layout is rebuilt before values are filled in.
            GUIUtils.updateLayout(_contentGroup, true);
            updateGoalsValue();
        }

        private void clearGoalItems()
        {
            foreach (var childGoalItem in _goalItems)
                Destroy(childGoalItem.Value.gameObject);
            _goalItems.Clear();
        }

        private void updateGoalsValue()
        {
            var goals = _data.milestones[_currentTab];
            var pevGoals = _currentTab > 0 ? _data.milestones[_currentTab - 1] : null;
            foreach (var item in _goalItems)
            {
                var id = item.Key;
                var counter = 0;
                var isDone = false;
                var isFuture = false;
                // Tabs before the milestone show their full stage target as done; the milestone's
                // own tab shows the server counter minus the previous target, e.g. 25 after 10
                // shows 15; later tabs show as future with 0.
                if (_currentTab < _data.milestone)
                {
                    counter = goals[id].goal;
                    if (pevGoals != null && pevGoals.ContainsKey(id))
                        counter -= pevGoals[id].goal;
                    isDone = true;
                }
                else if (_currentTab == _data.milestone)
                {
                    // A missing counter or goal for this id leaves the item at 0 and not done.
                    if (_data.counters != null && _data.counters.ContainsKey(id) && goals != null && goals.ContainsKey(id))
                    {
                        counter = _data.counters[id];
                        if (pevGoals != null && pevGoals.ContainsKey(id))
                            counter -= pevGoals[id].goal;
                        isDone = goals[id].done;
                    }
                }
                else
                {
                    isFuture = true;
                }
                item.Value.setValues(isFuture, counter, isDone);
            }
        }
#endregion Goals

#region RewardOffers
        private void updateRewardOffers()
        {
            var rewards = _data.rewards[_currentTab];

            // Slots are unlocked only on tab milestone-1, or on the last tab once milestone
            // exceeds the tab count; e.g. 5 tabs and milestone 6 unlock tab 4.
            var isClaimed = _currentTab == _data.milestone - 1 || _data.milestone > _tabPanel.count && _currentTab == _tabPanel.count - 1; 
            // The tab right after the unlocked one counts as current and is not greyed while
            // locked.
            var isCurrent = _currentTab == _data.milestone;

            // Claimed is the inverse of the availability flag, and the slot is locked on every tab
            // except the unlocked one.
            _claimButton.setData(new RewardItemWrapper
            {
                reward = rewards.free.addBonuses(true)
            }, !_rewardsState.freeAvalible, !isClaimed, isCurrent);

            _premButton.setData(new RewardItemWrapper
            {
                reward = rewards.offer_for_prem.reward.addBonuses(true),
                price = rewards.offer_for_prem.price
            }, !_rewardsState.premAvalible, !isClaimed, isCurrent);


            // With no product collection for this tab, the real-money slot is locked and shows
            // only its reward.
            if (_data.offerProducts.Count <= _currentTab)
            {
                _offerButton.setData(new RewardItemWrapper
                {
                    reward = rewards.offer_for_real.rewards.addBonuses(true),
                }, !_rewardsState.offerAvalible, true, isCurrent);
                return;
            }

            var tempOfferollection = _data.offerProducts[_currentTab];
            // An unknown product id leaves product null.
            var product = tempOfferollection.ContainsKey(rewards.offer_for_real.product_id)
                ? tempOfferollection[rewards.offer_for_real.product_id]
                : (ProductWrapper?)null;
            // The slot is unlocked only on the unlocked tab with a known product; otherwise it is
            // locked but still passes any found product so its splashes show.
            if (product != null && isClaimed)
            {
                _offerButton.setData(new RewardItemWrapper
                {
                    reward = rewards.offer_for_real.rewards.addBonuses(true),
                    product = product.Value
                }, !_rewardsState.offerAvalible, false, isCurrent);
            }
            else
            {
                _offerButton.setData(new RewardItemWrapper
                {
                    reward = rewards.offer_for_real.rewards.addBonuses(true),
                    product = product
                }, !_rewardsState.offerAvalible, true, isCurrent);
            }
        }

        private void onRewardOfferClaim()
        {
            onClaim?.Invoke();
        }

        private void onRewardOfferBuy()
        {
            onBuy?.Invoke();
        }

        private void onRewardOfferBuyReal()
        {
            // Sends the current tab's real-money product id, only when a listener exists.
            if(onBuyReal != null)
            {
                var rewards = _data.rewards[_currentTab];
                onBuyReal(rewards.offer_for_real.product_id);
            }
        }
#endregion RewardOffers
    }
}
