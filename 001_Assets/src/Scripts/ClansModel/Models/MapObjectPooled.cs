using System.Collections.Generic;
using Data.GameObjects.Loot;
using Data.GameObjects.Ships;

namespace Game.MapObjects.Data
{
    public class MapObjectPooled<T> : MapObject
    {
        public MapObjectPooled()
        {
        }

        public List<T> pooled { get; set; }
    }
}
