using Data.GameObjects.Loot;
using Data.GameObjects.Ships;

namespace Game.MapObjects.Data
{
    public class MapObject
    {
        public string id;
        public string parentId;

        public MapObject()
        {
        }
    }
}
