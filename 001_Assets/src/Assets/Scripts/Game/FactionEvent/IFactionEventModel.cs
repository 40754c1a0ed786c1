/*
 * Declares the faction event model contract: an update event, duration, the event record and tier
 * settings, activity, availability and time-left checks, callback-based calls to claim the free
 * reward, buy a reward and fetch changes, and a test of whether a server event concerns this
 * model.
 */
using Data.GameObjects;
using Game.Requirements;
using Server.Auxiliary;
using System;
using System.Collections.Generic;

namespace Game.FactionEvent
{
    public interface IFactionEventModel : IServerModel, IRequirementExtractor, IDisposable
    {
        event Action onDataUpdate;
        long duration { get; }
        GOFactionEvent faction_event { get; }
        FactionEventSettings settings { get; }

        bool isEventActive();
        bool isEventAvalible();
        long getTimeLeft();
        void claimFreeReward(Action<Server.ServerAnswer> onDone = null);
        void buyReward(Action<Server.ServerAnswer> onDone = null);
        void getChanged(Action<RecompenseHandle> onDone = null);
        int getMilestoneAfterCheck();
        bool isMessageChangeModel(Dictionary<string, object> serverEvent);
        FactionEventSettings.FactionTierData getCurrentSettings();
    }
}
