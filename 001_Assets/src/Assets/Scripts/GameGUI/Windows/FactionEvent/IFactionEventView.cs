/*
 * Declares what the presenter calls on the faction event window and the three events it raises:
 * claim, premium buy, and real-money buy by product id.
 */
using System;

namespace GameGUI.Windows.FactionEvent
{
    public interface IFactionEventView : IGUIDialog
    {
        event Action onClaim;
        event Action onBuy;
        event Action<string> onBuyReal;
        
        void show(string faction);
        void init(FactionEventInfoWrapper data);
        void updateInfo(FactionEventInfoWrapper data);
        void updateTimer(long timeLeft);
        void updateRewardsState(FactionEventRewardState rewardsState);
        void updateLoading(bool isLoading);
    }
}
