/*
 * Weekly map object with a current day string and a state. Aliases share values:
 * UnlockedNotStarted equals Active and InProgress equals Finished, so comparisons cannot separate
 * them.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectWeekly : MapObject
    {
        public string currentDay;
        public State state;

        public MapObjectWeekly()
        {
        }

        public enum State
        {
            Locked,
            Active,
            PreliminaryEnded,
            Finished,
            // имена состояний из других версий
            Disabled = Locked,
            Default = Active,
            UnlockedNotStarted = Active,
            Over = PreliminaryEnded,
            Closed = Finished,
            InProgress = Finished
        }
    }
}
