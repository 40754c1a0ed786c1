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
            Finished
        }
    }
}
