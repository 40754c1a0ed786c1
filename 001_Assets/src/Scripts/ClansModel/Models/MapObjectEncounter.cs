/*
 * Encounter map object carrying episode progress, hard-mode and extra flags, level requirement,
 * icon name and a reload timestamp, plus extension predicates that group related states.
 */
using Server;

namespace Game.MapObjects.Data
{
    public class MapObjectEncounter : MapObject
    {
        public State state;
        public bool  isExtraEncounter;
        public int   episodesCount;
        public int   finishedEpisodes;
        public long  sideEncounterReloadTime;
        public int   cooldownDuration;
        public bool  isHardMode;
        public int   levelRequirement;
        public string specialIconName;

        public MapObjectEncounter()
        {
        }

        /// <summary>
        /// Time left until sideEncounterReloadTime, in the units of nowTimestamp; negative once it
        /// has passed. IServerTime is fetched from the global container on each call.
        /// </summary>
        public long cooldownRemaining()
        {
            IServerTime serverTime = TheGame.ioc.getClass<IServerTime>();
            return sideEncounterReloadTime - serverTime.nowTimestamp;
        }


        public enum State
        {
            Invisible,
            Locked,
            OnCooldown,
            Active,
            Finished,
            FinishedInvisible,
            // имена состояний из другой версии
            ActiveOrNone = Active,
            FinishedOnly = Finished,
            Closed = Locked
        }
    }

    public static class MapObjectEncounterStateExtention
    {
        /// <summary>
        /// FinishedInvisible counts as both invisible and finished, and aliases compare equal to
        /// their targets, so isFinished(FinishedOnly) is true; test these predicates rather than
        /// single states.
        /// </summary>
        public static bool isInvisible(this MapObjectEncounter.State state)
        {
            return state == MapObjectEncounter.State.Invisible ||
                   state == MapObjectEncounter.State.FinishedInvisible;
        }

        public static bool isFinished(this MapObjectEncounter.State state)
        {
            return state == MapObjectEncounter.State.Finished ||
                   state == MapObjectEncounter.State.FinishedInvisible;
        }
    }
}
