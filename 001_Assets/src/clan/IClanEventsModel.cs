/*
 * Declares the clan events model. activateEvent and claimEventReward each take an event given by a
 * string. Three events report store updates, whole-list updates and single-event updates, the last
 * carrying a string.
 */
using System;
using Game;

namespace GameGUI.Windows.Clan
{
    public interface IClanEventsModel : IServerModel
    {
        event Action onClanStoreUpdate;
        event Action onClanEventsUpdate;
        event Action<string> onClanEventUpdate;
         
        void activateEvent(string eventId);
        void claimEventReward(string eventId);
    }
}
