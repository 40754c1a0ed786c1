/*
 * Runs WeeklyWindow for the weekly map object. The locked overload of init shows a placeholder:
 * unknown enemies, no reward, every day as future, and an unlock-level lock. The other overload
 * finds today's faction in the ordered faction list, then builds the day strip, header,
 * description, enemies and rewards, and clears weekly notifications. Closing goes through
 * onClosing. After the attack button it raises onNext; otherwise it dispatches
 * "interact_with_zoomed_stop". Rewards come from mission templates named "weekly_<faction>" plus
 * the player's "weekly_stash" entry.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.MapObjects.Data;
using Game.Quest;
using Game.Requirements;
using GameGUI.Notification;
using Platform;
using UnityEngine;

namespace GameGUI.Windows
{
    public class WeeklyPresenter : IGUIMediatorState
    {
        private const int LastDayIndex = 6;
        /// <summary>
        /// Name of the stash entry holding extra rewards, which are shown only on the random day or
        /// in the next-day preview.
        /// </summary>
        private const string WeeklyStashName = "weekly_stash";

        private readonly ISimpleLibrary<GOMissionTemplate> _missionLibrary;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IResourceManager _resourceManager;
        private readonly ILocalization _localization;
        private readonly IPlayerState _playerState;
        private readonly IGUIManager _guiManager;

        private readonly LazyInjection<IGUINotificationAggregator> _notificationAggregator = new LazyInjection<IGUINotificationAggregator>();
        
        
        private IWeeklyView _view;
        /// <summary>
        /// Set only by onAttack, it tells onClosing whether the close came from the fight button.
        /// </summary>
        private bool _isAttacking;

        public event Action onNext;

        public WeeklyPresenter(ISimpleLibrary<GOMissionTemplate> missionLibrary, IEventDispatcher eventDispatcher,
            IResourceManager resourceManager, ILocalization localization, IPlayerState playerState, IGUIManager guiManager)
        {
            _missionLibrary = missionLibrary;
            _eventDispatcher = eventDispatcher;
            _resourceManager = resourceManager;
            _localization = localization;
            _playerState = playerState;
            _guiManager = guiManager;
        }

        public void init(MapObjectWeekly data)
        {
            MapObjectWeekly.State state = data.state;
            // Only the Locked state is handled here; any other state throws.
            switch (state)
            {
                case MapObjectWeekly.State.Locked:
                {
                    _view = _guiManager.loadWindow<WeeklyWindow>();
                    _view.onClosed += onClosing;
                    _view.title = _localization.localizedOrKey(LocPath.RegionObjects.WeeklyName);
                    _view.day = string.Empty;
                    _view.dayColor = GUIConstant.ColorPaltry;
                    _view.currentDayColor = GUIConstant.ColorPaltry;
                    _view.currentDayTitle = _localization.localizedOrKey("dialog/general/locked");
                    _view.currentDayDescriptionState = "locked";
                    
                    // The enum value is formatted by name, so the sprite name is "day_" followed
                    // by the random member's name.
                    _view.currentDayImage = GUIUtils.getBundledSprite(_resourceManager, "Weekly",
                        string.Format("day_{0}", GOHeroFactionWithRandom.random));

                    _view.setEnemies(GOHeroUnknown.getThree());
                    _view.setReward(null, null, null);
                    
                    QuestTemplate anyQeustTemplate = WeeklyQuestHelper.getAnyWeeklyQuest();
                    // The unlock level is read from the requirements of any weekly quest and
                    // inserted into the localized unlock format.
                    string lockString = string.Format(_localization.localizedOrKey("dialog/general/button/unlock_level"),
                        anyQeustTemplate.reqs.level());
                    _view.lockMe(lockString, LockReason.Requirement);

                    // With index -1, every day index is greater than the current one, so all days
                    // render as future with no passed days.
                    refreshDays(-1, WeeklyQuestHelper.getOrderedWeeklyFactions(), false);
                    _view.setCurrentDayIndex(-1, false);
                    _view.show();

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void init(MapObjectWeekly data, GOHero[] enemies)
        {
            _view = _guiManager.loadWindow<WeeklyWindow>();
            // Only this overload subscribes to onAttack, so onNext can be raised only from a
            // playable window.
            _view.onAttack += onAttack;
            _view.onClosed += onClosing;

            bool currentDayCompleted;
            List<GOHeroFactionWithRandom> orderedFactions = WeeklyQuestHelper.getOrderedWeeklyFactions();
            // The helper's result is nullable; .Value throws InvalidOperationException when no
            // current faction is found.
            GOHeroFactionWithRandom currentFaction = WeeklyQuestHelper.getCurrentWeeklyFaction(orderedFactions,
                out currentDayCompleted).Value;
            // This index selects both the long day name and the current cell, so the faction order
            // must match the day order in LocPath.
            int currentFactionIndex = orderedFactions.IndexOf(currentFaction);
            string[] fractionShortDays = LocPath.DaysLong; 
            refreshDays(currentFactionIndex, orderedFactions, currentDayCompleted);

            _view.title = _localization.localizedOrKey(LocPath.RegionObjects.WeeklyName);
            _view.day = fractionShortDays[currentFactionIndex];

            Color currentFactionColor = factionColor(currentFaction);
            _view.dayColor = currentFactionColor;
            _view.currentDayColor = currentFactionColor;
            _view.currentDayImage = GUIUtils.getBundledSprite(_resourceManager, "Weekly",
                string.Format("day_{0}", currentFaction));

            string dayDescription = this.dayDescription(currentFaction);
            if (string.IsNullOrEmpty(dayDescription))
            {
                _view.hideDayTitle();
            }
            else
            {
                _view.currentDayTitle = dayDescription;
            }

            // Completed gives "return_tomorrow"; otherwise the random day gives "sunday_reward"
            // and any other day "today_reward".
            _view.currentDayDescriptionState = currentDayCompleted ? "return_tomorrow" : 
                currentFaction == GOHeroFactionWithRandom.random ? "sunday_reward" : "today_reward";
            _view.attackButtonActive = !currentDayCompleted;
            _view.setEnemies(enemies);
            
            updateRewards(currentFaction, currentDayCompleted);

            // Opening the playable window removes every pending weekly notification.
            _notificationAggregator.instance.removeNotifications(NotificationType.Weekly);

            _view.show();
        }

        private void updateRewards(GOHeroFactionWithRandom currentFaction, bool currentDayCompleted)
        {
            RecompenseHelper currentAdditionalRewards = null;
            Dictionary<string, RecompenseHelper> stash = _playerState.state.stash.by_name;
            if (stash != null)
            {
                // If the entry is missing, currentAdditionalRewards stays null.
                stash.TryGetValue(WeeklyStashName, out currentAdditionalRewards);
            }

            // The random day completed means nothing is left to offer, so the reward block is
            // hidden.
            if (currentFaction == GOHeroFactionWithRandom.random && currentDayCompleted)
            {
                _view.toggleReward(false);
            }
            else if (currentDayCompleted)
            {
                // Once another day is completed, the random day's rewards and stash extras are
                // shown as a preview under the "sunday" title.
                RecompenseHelper rewards = missionTemplateByFaction(GOHeroFactionWithRandom.random).level_rewards;
                _view.setReward("sunday", rewards, currentAdditionalRewards);
                _view.toggleReward(true);
            }
            else
            {
                RecompenseHelper rewards = missionTemplateByFaction(currentFaction).level_rewards;
                // Stash extras are added to today's rewards only when today is the random day.
                RecompenseHelper additionalRewards = currentFaction == GOHeroFactionWithRandom.random ? currentAdditionalRewards : null;
                _view.setReward("today", rewards, additionalRewards);
                _view.toggleReward(true);
            }
        }

        private void onAttack()
        {
            _isAttacking = true;
            _view.close();
        }

        /// <summary>
        /// Runs on every close of the window, including closes from the locked window.
        /// </summary>
        private void onClosing(IGUIView _)
        {
            if (_isAttacking && onNext != null)
            {
                onNext();
            }
            else
            {
                _eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);
            }
        }

        /// <summary>
        /// Rebuilds the strip from scratch. Example: with current index 2, days 0 and 1 are passed
        /// (win or fail). Day 2 is current, or shown as a won passed day if completed. Days 3
        /// onward are future.
        /// </summary>
        private void refreshDays(int currentFactionIndex, List<GOHeroFactionWithRandom> factionsInDaysOrder, bool currentDayCompleted)
        {
            _view.clearDays();

            string[] fractionShortNames = LocPath.DaysShort; 
            for (int dayIndex = 0; dayIndex < factionsInDaysOrder.Count; dayIndex++)
            {
                string faction = factionsInDaysOrder[dayIndex].ToString();
                
                WeeklyDay weeklyDay = _view.createDay();

                if (dayIndex < currentFactionIndex)
                {
                    // A passed day counts as won if any storage key starts with "weekly" and ends
                    // with that faction's name.
                    bool fractionDayCompleted = hasCompletedFactionDay(faction);
                    Sprite rewardSprite = completedRewardSpriteByFaction(factionsInDaysOrder[dayIndex]);
                    weeklyDay.showPassed(fractionDayCompleted, rewardSprite);
                    
                    weeklyDay.ShowToolTip(WeeklyDay.WeeklyDayTime.Passed, faction, 
                        fractionDayCompleted? WeeklyDay.WeeklyDaySuccess.Win : WeeklyDay.WeeklyDaySuccess.Fail);
                }
                else if (dayIndex == currentFactionIndex)
                {
                    if (currentDayCompleted)
                    {
                        Sprite rewardSprite = completedRewardSpriteByFaction(factionsInDaysOrder[dayIndex]);
                        weeklyDay.showPassed(true, rewardSprite);
                        
                        weeklyDay.ShowToolTip(WeeklyDay.WeeklyDayTime.Passed, faction, WeeklyDay.WeeklyDaySuccess.Win);
                    }
                    else
                    {
                        weeklyDay.showCurrent(factionColor(factionsInDaysOrder[dayIndex]), fractionShortNames[dayIndex]);
                    }
                    // Only reached when the current index matches a day, so the locked path's -1
                    // never calls it here.
                    _view.setCurrentDayIndex(dayIndex, currentDayCompleted);
                }
                else
                {
                    weeklyDay.showFuture(factionColor(factionsInDaysOrder[dayIndex]), fractionShortNames[dayIndex],
                        factionsInDaysOrder[dayIndex] == GOHeroFactionWithRandom.random);
                    
                    weeklyDay.ShowToolTip(WeeklyDay.WeeklyDayTime.Future, faction, WeeklyDay.WeeklyDaySuccess.None);
                }
            }
        }

        private Color factionColor(GOHeroFactionWithRandom faction)
        {
            // Non-random factions take their colour from GUIConstant; the random day is white.
            return faction == GOHeroFactionWithRandom.random ? Color.white : GUIConstant.factionColor(faction);
        }

        private bool hasCompletedFactionDay(string factionName)
        {
            return _playerState.state.storageKeyExists(key => key.StartsWith("weekly") && key.EndsWith(factionName));
        }

        private string dayDescription(GOHeroFactionWithRandom currentFaction)
        {
            if (currentFaction == GOHeroFactionWithRandom.random)
            {
                // An empty result makes init hide the day title and enlarge the description.
                return string.Empty;
            }
            else
            {
                return _localization.localizedOrKey(string.Format("dialog/weekly/title_day/{0}", currentFaction));
            }
        }

        private GOMissionTemplate missionTemplateByFaction(GOHeroFactionWithRandom faction)
        {
            // Example: the random faction looks up "weekly_random".
            return _missionLibrary.itemById(string.Format("{0}_{1}", "weekly", faction));
        }

        private Sprite completedRewardSpriteByFaction(GOHeroFactionWithRandom faction)
        {
            if (faction == GOHeroFactionWithRandom.random)
            {
                // The random day's icon is always gold, without reading its template.
                return GUIConstant.SpriteGold;
            }

            RecompenseHelper reward = missionTemplateByFaction(faction).level_rewards;
            // The icon is the first inventory item of the faction's level rewards, loaded from the
            // "Items" bundle.
            string itemId = reward.inventory.first().Key;
            Sprite sprite = GUIUtils.getBundledSprite(_resourceManager, "Items", itemId);

            return sprite;
        }
    }
}
