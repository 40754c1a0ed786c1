/*
 * Contract for clan event notifications and the two commands that send event activation and reward
 * claims.
 */
using System;

namespace GameGUI.Windows.Clan
{
    public interface IClanEventsModel : Game.IServerModel
    {
        event Action onClanStoreUpdate;
        event Action onClanEventsUpdate;
        event Action <string> onClanEventUpdate;

        void activateEvent(string eventId);
        void claimEventReward(string eventId);
    }
}
