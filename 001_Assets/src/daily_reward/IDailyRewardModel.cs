/*
 * Declares the daily reward model. currents holds the DailyRewardWrapper list, and
 * secondsUntilNextRewards is an int of the type IDailyRewardListWindow.showRemainingTimer takes.
 * onDailyRewardsChanged reports changes.
 */
using System;
using System.Collections.Generic;
using Game;

namespace GameGUI.Windows.DailyReward {

    public interface IDailyRewardModel : IServerModel {

        event Action onDailyRewardsChanged;
        int secondsUntilNextRewards { get; }

        List<DailyRewardWrapper> currents { get; }

        void startDailyReward(string id);
        void claimDailyReward(string id);
    }
}
