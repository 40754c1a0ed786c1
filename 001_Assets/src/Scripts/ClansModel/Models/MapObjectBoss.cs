/*
 * Boss map object with event id, cooldown durations, a loose flag and a state. The enum's later
 * names are aliases with the same numeric values, so they compare equal to their targets.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectBoss : MapObject
    {
        public string eventId;
        
        public long remainCooldownDuration;

        public long cooldownDuration;

        public bool loose;

        public State state;

        public MapObjectBoss()
        {
        }
        
        public enum State
        {
            NotExisting,
            Available,
            Active,
            Finished,
            Cooldown,
            // имена состояний из другой версии
            Default = Active,
            Open = Available,
            Closed = NotExisting
        }
	}
}
