/*
 * PvP building with state, reward flag and scene object id; explicit values 0 to 2 fix the
 * numbers, and Unknown, Default and Captured equal them.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectPvPBuilding : MapObject
    {
        public State state;
        public bool  hasReward;
        public string sceneObjectId;

        public MapObjectPvPBuilding()
        {
            
        }
        
        public enum State
        {
            Locked = 0,
            Active = 1,
            UserIsOwner = 2,
            // имена состояний из другой версии
            Unknown = Locked,
            Default = Active,
            Captured = UserIsOwner
        }
    }
}
