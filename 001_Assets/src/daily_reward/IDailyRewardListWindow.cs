/*
 * Declares the daily reward list view. Its start and claim events carry a string matching
 * IDailyRewardModel's startDailyReward and claimDailyReward parameters, and update takes the type
 * of the model's currents list.
 */
using System;
using System.Collections.Generic;

namespace GameGUI.Windows.DailyReward
{
    public interface IDailyRewardListWindow: IGUIView
    {
        event Action<string> onStartDailyReward;
        event Action<string> onClaimDailyReward;
        void update(List<DailyRewardWrapper> currents);

        void showRemainingTimer(int remaining);
        void hideRemainingTimer();
    }
}
