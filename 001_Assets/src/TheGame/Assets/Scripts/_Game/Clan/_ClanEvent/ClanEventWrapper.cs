/*
 * Wraps one clan event template, found by its ident, together with the clan's live or finished
 * record of that event from the player state. The constructor resolves the template and the record
 * once. If the ident isn't in the library or the player has no clan, isClanEvent stays false and
 * eventData stays null, which is why later methods check for null. The state property rereads the
 * player state on each access. The stage and reward methods map the event's points onto the
 * league's range rows and split rewards among members or by each player's contribution.
 */
#region Usings

using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using Data.GameObjects;
using UnityEngine;
using System.Globalization;
#endregion

namespace Game.Clan.Event
{
    public class ClanEventWrapper
    {
        #region IClass

        private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private LazyInjection<ILeagueModel> _leagueModel = new LazyInjection<ILeagueModel>();
        private LazyInjection<ISimpleLibrary<ClanEventTemplate>> _clanEventLibrary = new LazyInjection<ISimpleLibrary<ClanEventTemplate>>();

        #endregion
        #region Constructor

        /// <summary>
        /// Order matters: the template is looked up before the clan check, so a known event for a
        /// player without a clan has a template but no eventData.
        /// </summary>
        public ClanEventWrapper(string eventIdent)
        {
            ident = eventIdent;

            if (_clanEventLibrary.instance.keys.Contains(eventIdent))
            {
                template = _clanEventLibrary.instance.itemById(eventIdent);
            }
            else
            {
                isClanEvent = false;
                return;
            }

            if (string.IsNullOrEmpty(_playerState.instance.state.clan.id))
            {
                isClanEvent = false;
                return;
            }

            // When neither clan list holds this ident, eventData is a freshly constructed
            // GOClanEvent and id is an empty string.
            id = getEventData(out eventData);

            isClanEvent = true;
        }

        #endregion
        #region Parameters

        public enum ClanEventState
        {
            available = 0,
            activated = 1,
            not_available = 2,
            finished = 3,
            cooldown = 4,
        }

        public string ident { get; private set; }
        public string id { get; private set; }

        public bool isClanEvent { get; private set; }
        /// <summary>
        /// Checks run in priority order: not a clan event or region not opened, then finished, then
        /// active (cooldown or activated), otherwise available. A template with no region never
        /// fails the region check.
        /// </summary>
        public ClanEventState state
        {
            get
            {
                if ( !isClanEvent || 
                    (!string.IsNullOrEmpty(template.region) && !_playerState.instance.state.regions.opened.ContainsKey(template.region))
                )
                {
                    return ClanEventState.not_available;
                }
                foreach (var clanEvent in _playerState.instance.state.clan.events_finished)
                {
                    if (clanEvent.Value.ident == ident)
                    {
                        return ClanEventState.finished;
                    }
                }

                foreach (var clanEvent in _playerState.instance.state.clan.events)
                {
                    if (clanEvent.Value.ident == ident)
                    {
                        if (clanEvent.Value.status == ClanEventStatus.cooldown)
                        {
                            return ClanEventState.cooldown;
                        }
                        return ClanEventState.activated;
                    }
                }

                return ClanEventState.available;
            }
        }
        public readonly GOClanEvent eventData;
        public readonly ClanEventTemplate template;


        #endregion
        #region Main Functions

        /// <summary>
        /// Finished events are searched before active ones, so a finished record wins if both lists
        /// hold the ident. For a finished record the returned id is the record's own id field; for
        /// an active one it is the dictionary key.
        /// </summary>
        private string getEventData(out GOClanEvent resultEvent)
        {
            resultEvent = new GOClanEvent();
            foreach (var clanEvent in _playerState.instance.state.clan.events_finished)
            {
                if (clanEvent.Value.ident == ident)
                {
                    resultEvent = clanEvent.Value;
                    return clanEvent.Value.id;
                }
            }

            foreach (var clanEvent in _playerState.instance.state.clan.events)
            {
                if (clanEvent.Value.ident == ident)
                {
                    resultEvent = clanEvent.Value;
                    return clanEvent.Key;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks the league's ranges from the last row down and returns the first row whose
        /// threshold (column 0) the points reach. Example: thresholds 0, 100, 250 and 180 points:
        /// row 2 fails, row 1 passes, so the result is 1. Points below every threshold give 0, as
        /// does a null eventData.
        /// </summary>
        public int getStageId()
        {
                int points = eventData == null ? 0 : eventData.value;
                for (int i = template.getCurrentRanges(_leagueModel.instance.myLeague).Count - 1; i >= 0; i--)
                {
                    if (points >= (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[i][0])
                    {
                        return i;
                    }
                }
                return 0;
        }

        /// <summary>
        /// Clamps at the last range, so on the top stage next equals current: with three ranges and
        /// current stage 2 the result stays 2.
        /// </summary>
        private int getNextStageId()
        {
            int currentStage = getStageId();
            if (template.getCurrentRanges(_leagueModel.instance.myLeague).Count - 1 > currentStage)
            {
                currentStage++;
            }
            return currentStage;
        }

        /// <summary>
        /// The goal is the next stage's threshold, or the current stage's threshold once the top
        /// stage is reached.
        /// </summary>
        public int getStageGoal()
        {
            int nextStage = getNextStageId();
            return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[nextStage][0];
        }

        /// <summary>
        /// Column 2 holds the stage reward; this returns the same value as getCurrentStageReward.
        /// </summary>
        public int getStageReward()
        {
            int currentStage = getStageId();
            return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[currentStage][2];
        }

        public int getCurrentStageReward()
        {
            int currentStage = getStageId();
            return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[currentStage][2];
        }

        public int getNextStageReward()
        {
                int nextStage = getNextStageId();
                return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[nextStage][2];
        }


        /// <summary>
        /// Divides the next stage reward evenly by clan member count in float, then truncates: 1000
        /// over 3 members gives 333. No members gives 0.
        /// </summary>
        public int getNextShareReward()
        {
            int fullReward = getNextStageReward();
            float divider = _playerState.instance.state.clan.members.Count;
            return (int)(divider == 0 ? 0 : fullReward / divider);
        }

        /// <summary>
        /// Column 3 is the overall reward that getAdditionalReward splits by contribution.
        /// </summary>
        public int getStageRewardOverall()
        {
                int currentStage = getStageId();

                return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[currentStage][3];
        }

        public int getNextStageRewardOverall()
        {
            int currentStage = getNextStageId();
            return (int)template.getCurrentRanges(_leagueModel.instance.myLeague)[currentStage][3];
        }

        /// <summary>
        /// Unlike getNextShareReward, this divides by the number of entries in eventData.data
        /// rather than by clan members.
        /// </summary>
        public int getPlayerCLanPartReward()
        {
                float reward = getCurrentStageReward();
                float divider = eventData != null && eventData.data != null ? eventData.data.Count : 0;
                return (int)(divider == 0 ? 0 : reward / divider);
        }

        public int getMyAdditionalReward()
        {
            return getAdditionalReward(_playerState.instance.id);
        }

        public int getAdditionalReward(string id)
        {
                return getAdditionalReward(id, getStageRewardOverall());
        }

        public int getMyNextAdditionalReward()
        {
            return getAdditionalReward(_playerState.instance.id, getNextStageRewardOverall());
        }

        public int getNextAdditionalReward(string id)
        {
            return getAdditionalReward(id, getNextStageRewardOverall());
        }

        /// <summary>
        /// Scales reward by the player's diff as a fraction of the event's total value, then rounds
        /// up: reward 500, diff 40, value 120 gives 166.67, returned as 167. Missing data, an
        /// unknown id or a total of 0 give 0.
        /// </summary>
        private int getAdditionalReward(string id, float reward)
        {
            if (eventData == null || eventData.data == null || !eventData.data.ContainsKey(id))
            {
                return 0;
            }

            float diff = eventData.value == 0 ? 0f : (float)eventData.data[id].diff / eventData.value;
            return Mathf.CeilToInt(reward * diff);
        }

        /// <summary>
        /// Being static, it resolves dependencies from TheGame.ioc directly. Finished events are
        /// searched before active ones and the first match of the type wins. Idents missing from
        /// the library are skipped, and null means no match.
        /// </summary>
        public static ClanEventWrapper getClanEventByType(ClanEventType type)
        {
            ISimpleLibrary<ClanEventTemplate> eventsLibrary = TheGame.ioc.getClass<ISimpleLibrary<ClanEventTemplate>>();
            IPlayerState playerState = TheGame.ioc.getClass<IPlayerState>();

            foreach (var clanEvent in playerState.state.clan.events_finished)
            {
                if (eventsLibrary.keys.Contains(clanEvent.Value.ident) && eventsLibrary.itemById(clanEvent.Value.ident).type == type)
                {
                    return new ClanEventWrapper(clanEvent.Value.ident);
                }
            }

            foreach (var clanEvent in playerState.state.clan.events)
            {
                if (eventsLibrary.keys.Contains(clanEvent.Value.ident) && eventsLibrary.itemById(clanEvent.Value.ident).type == type)
                {
                    return new ClanEventWrapper(clanEvent.Value.ident);
                }
            }

            return null;
        }

        /// <summary>
        /// Parses ended_at in the fixed format with invariant culture, then subtracts the server
        /// offset and the current server time in Unix seconds. Nothing clamps the result, so it
        /// turns negative after the end. A missing record or end time gives 0.
        /// </summary>
        public long getRemainDuration()
        {
            if (eventData == null || string.IsNullOrEmpty(eventData.ended_at))
            {
                return 0;
            }

            Server.IServerTime serverTime = TheGame.ioc.getClass<Server.IServerTime>();

            var endDT = System.DateTime.ParseExact(eventData.ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Common.Utils.dateTimeToUnixTimeStamp(endDT) - serverTime.serverOffset - Common.Utils.dateTimeToUnixTimeStamp(serverTime.now);
        }

        /// <summary>
        /// Example: 10:00:00 to 12:00:00 on one day gives 7200. Seconds are truncated to int before
        /// widening to long; either timestamp missing gives 0.
        /// </summary>
        public long getDuration()
        {
            if (eventData == null || string.IsNullOrEmpty(eventData.ended_at) || string.IsNullOrEmpty(eventData.started_at))
            {
                return 0;
            }

            var endDT = System.DateTime.ParseExact(eventData.ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var startDt = System.DateTime.ParseExact(eventData.started_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return (int)(endDT - startDt).TotalSeconds;
        }

        /// <summary>
        /// Returns the player's own contribution (diff) in this event, or 0 when they have no
        /// entry.
        /// </summary>
        public int getPlayerValue()
        {
            int value = 0;
            if (eventData != null && eventData.data != null && eventData.data.ContainsKey(_playerState.instance.id))
            {
                value = eventData.data[_playerState.instance.id].diff;
            }

            return value;
        }

        /// <summary>
        /// Uses the same lookup as getPlayerValue but returns the entry's count.
        /// </summary>
        public int getPlayerAttack()
        {
            int value = 0;
            if (eventData != null && eventData.data != null && eventData.data.ContainsKey(_playerState.instance.id))
            {
                value = eventData.data[_playerState.instance.id].count;
            }

            return value;
        }
        #endregion

        /// <summary>
        /// Sums progress_points of the first set stages. A set of 0 gives 0, and set must not
        /// exceed the number of stages.
        /// </summary>
        public int getProgressPointsBySet(int set)
        {
            int progress = 0;
            for(int i = 0; i < set; i++)
            {
                progress += template.stages[i].progress_points;
            }
            return progress;
        }
    }
}
