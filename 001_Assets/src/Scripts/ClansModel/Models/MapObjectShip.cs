
/*
 * Ship map object with a progression state; Default and Closed equal Active and Locked, so they
 * compare equal.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectShip : MapObject
    {
        public State state;

        public MapObjectShip()
        {            
        }
        

        public enum State
        {
            Locked,
            Active,
            PreliminaryEnded,
            Finished,
            // имена состояний из другой версии
            Default = Active,
            Closed = Locked
        }
    }
}
