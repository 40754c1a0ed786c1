/*
 * Map object holding a list of children, e.g. a region's chests.
 */
using System.Collections.Generic;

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
