/*
 * Region map object aggregating total and completed counts for main quests, side encounters, hard
 * mode, ships and chests, alongside two PvP buildings, extras and a separate regionId. Its state
 * names what the region currently offers; the aliases, including Non for Invisible and Closed for
 * Finished, carry the same numeric values, so comparisons cannot tell an alias from its target.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectRegion : MapObject
    {
        public State state;
        public MapObjectPvPBuilding buildingData1;
        public MapObjectPvPBuilding buildingData2;
        public int mainQuestsCount;
        public int mainQuestsCompleted;
        public int sideEncountersCount;
        public int sideEncountersCompleted;
        public int hardModeCount;
        public int hardModeCompleted;
        public int shipsCount;
        public int shipsCompleted;
        public int chestsCount;
        public int chestsCompleted;
        
        public string[] extras;
        public string regionId;

        public MapObjectRegion()
        {
        }

        public enum State
        {
            Invisible,
            Locked,
            HasMainQuest,
            HasHardMode,
            HasSideQuest,
            Finished,
            // имена состояний из другой версии
            Default = HasMainQuest,
            HardModeActive = HasHardMode,
            ExtraActive = HasSideQuest,
            Closed = Finished,
            Non = Invisible
        }
    }
}
