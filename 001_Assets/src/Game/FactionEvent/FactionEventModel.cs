/*
 * Exposes the player's current faction event and its settings, and sends the faction event server
 * commands. The event is read fresh from the player state's scheduler_events on each access, while
 * tier settings load once from storage on first use. dataUpdate raises onDataUpdate for state
 * messages that touch a faction key. getMilestoneAfterCheck works out, from the client-side
 * counters, how far the player has really progressed. The notification processor and the window
 * presenter rely on this for badges and alerts.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game.Requirements;
using Server;
using Server.Auxiliary;
using Data.Server.FactionEvent;
using Common;
using System.Linq;

namespace Game.FactionEvent
{
    /// <summary>
    /// Used  for model with "scheduler_events" updates. 
    /// </summary>
    public class FactionEventModel : ServerModel, IFactionEventModel
    {
        private readonly IPlayerState _playerState;
        private readonly IServerTime _serverTime;
        private readonly IRecompenseAccruer _recompenseAccruer;

        public FactionEventModel(ILog log, IServer server, IPlayerState playerState, IRecompenseAccruer recompenseAccruer, IServerTime serverTime) : base(log, server, true)
        {
            _playerState = playerState;
            _serverTime = serverTime;
            _recompenseAccruer = recompenseAccruer;
        }

        public GOFactionEvent faction_event
        {
            get
            {
                // Null whenever scheduler_events is absent, and every caller below treats a null
                // event as "no event".
                return _playerState.state.scheduler_events == null ? null : _playerState.state.scheduler_events.faction;
            }
        }

        public long duration
        {
            get
            {
                // Returns 0 without an event instead of failing on the null event.
                return faction_event == null ? 0 : faction_event.duration;
            }
        }


        private FactionEventSettings _settings;
        public FactionEventSettings settings
        {
            get
            {
                // Built through the IoC container on first access, which reads faction_event.json;
                // every later access reuses the same instance.
                if (_settings == null)
                {
                    _settings = Core.IoCUtility.instantiateWithDependencies<FactionEventSettings>(TheGame.ioc);
                }

                return _settings;
            }
        }

        public event Action onDataUpdate;

        [UserStateHandler("scheduler_events")]
        public void dataUpdate(Dictionary<string, object> serverEvent)
        {
            // Both conditions must hold: the event fires only when there are subscribers and at
            // least one message key mentions a faction.
            if (onDataUpdate != null && isMessageChangeModel(serverEvent))
            {
                onDataUpdate();
            }
        }

        /// <summary>
        /// Substring match on the keys, so "faction" and any key that contains it both count; an
        /// empty message returns false.
        /// </summary>
        public bool isMessageChangeModel(Dictionary<string, object> serverEvent)
        {
            bool result = false;
            foreach (string key in serverEvent.Keys)
            {
                if (key.Contains("faction"))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public bool isEventActive()
        {
            return faction_event != null && faction_event.isRun();
        }

        public bool isEventAvalible()
        {
            // Available needs more than running: the server must also have assigned a tier, which
            // the milestone and reward code dereferences.
            return isEventActive() && faction_event.tier != null;
        }

        /// <summary>
        /// Prefers the requirements of the tier the server assigned. Without a tier, it falls back
        /// to the first tier in the settings for the event's faction, or for pirate when there is
        /// no event or the faction string is empty. It returns null when the settings have no
        /// non-empty list for that faction.
        /// </summary>
        public List<Requirement> getRequirements()
        {
            if (faction_event != null && faction_event.tier != null)
                return faction_event.tier.reqs;

            string faction = faction_event == null || string.IsNullOrEmpty(faction_event.faction)
                ? GOHeroFaction.pirate.ToString() 
                : faction_event.faction;
            if (settings != null && settings.Data != null && settings.Data.tiers.ContainsKey(faction) && settings.Data.tiers[faction].Count > 0)
            {
                return settings.Data.tiers[faction][0].reqs;
            }
            return null;
        }

        public long getTimeLeft()
        {
            if (faction_event == null)
                return 0;
            // Not clamped: after expired_at passes, the result is negative; without an event it is
            // 0.
            return faction_event.expired_at - _serverTime.nowTimestamp;
        }

        /// <summary>
        /// Expects an event with a tier, since both are dereferenced without checks. It looks up
        /// the settings entry whose tier number equals the event's tier, and returns null when the
        /// faction is missing from the settings or no tier matches.
        /// </summary>
        public FactionEventSettings.FactionTierData getCurrentSettings()
        {
            FactionEventSettings.FactionTierData tierData = null;
            GOHeroFaction faction = faction_event.getFaction();
            if (settings.Data != null && settings.Data.tiers != null && settings.Data.tiers.ContainsKey(faction.ToString()))
            {
                List<FactionEventSettings.FactionTierData> tierDatas = settings.Data.tiers[faction.ToString()];
                tierData = tierDatas.Find(e => e.tier == faction_event.tier.tier);
            }
            return tierData;
        }

        public void claimFreeReward(Action<ServerAnswer> onDone = null)
        {
            _server.sendMessage(new SMClaimFreeReward(), (answer) =>
            {
                // The server answer is passed through unchanged; with no callback the reply is
                // simply dropped.
                if (onDone != null)
                    onDone(answer);
                return;
            }, false, true);
        }

        public void buyReward(Action<ServerAnswer> onDone = null)
        {
            // Same pass-through as the free claim, but it sends the premium buy command.
            _server.sendMessage(new SMBuyReward(), (answer) =>
            {
                if (onDone != null)
                    onDone(answer);
                return;
            }, false, true);
        }

        public void getChanged(Action<RecompenseHandle> onDone = null)
        {
            // Sent through the recompense accruer with deferred accrual, so the caller receives a
            // RecompenseHandle; the presenter disposes it straight away.
            _recompenseAccruer.sendWithDeferredAccrue(new SMGetChanged(), (recompense) =>
            {
                if (onDone != null)
                    onDone(recompense);
                return;
            });
        }

        /// <summary>
        /// Returns -1 without an available event. It returns cur_milestone unchanged when
        /// milestones or counters are missing, or when cur_milestone is past the list. Otherwise it
        /// scans from cur_milestone and returns the index of the first milestone with an unfinished
        /// goal whose counter is missing or below its goal. If every milestone is met, it returns
        /// the milestone count. Example: 3 milestones, cur_milestone 1, milestone 1 all met, and
        /// milestone 2 has "hero_dodge" at 3 of 5, so the result is 2.
        /// </summary>
        public int getMilestoneAfterCheck()
        {
            if (!isEventAvalible())
                return -1;

            int cur_milestone = faction_event.cur_milestone;
            if (faction_event == null || faction_event.tier == null || faction_event.tier.milestones == null ||
                faction_event.tier.milestones.Count <= cur_milestone || faction_event.counters == null)
                return cur_milestone;
            Dictionary<string, int> counters = faction_event.counters;

            for (var i = cur_milestone; i < faction_event.tier.milestones.Count; ++i)
            {
                Dictionary<string, GOFactionMilestoneData> milestone = faction_event.tier.milestones[i];
                foreach (KeyValuePair<string, GOFactionMilestoneData> item in milestone)
                {
                    string id = item.Key;
                    GOFactionMilestoneData data = item.Value;
                    // A null goal entry is skipped, so it never blocks a milestone.
                    if (data == null)
                        continue;

                    if (!data.done)
                    {
                        if (!counters.ContainsKey(id) || counters[id] < data.goal)
                        {
                            return i;
                        }
                    }
                }
            }

            return faction_event.tier.milestones.Count;
        }
    }
}
