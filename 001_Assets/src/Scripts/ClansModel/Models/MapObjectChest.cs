
/*
 * Chest map object with only a state; ChestsController sets Waited on surplus chests, and Closed
 * equals Locked.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectChest : MapObject
    {
        public State state;

        public MapObjectChest()
        {
        }
        
        public enum State
        {
            Locked,
            Active,
            Finished,
            Waited,
            // имена состояний из другой версии
            Closed = Locked
        }
    }
}
