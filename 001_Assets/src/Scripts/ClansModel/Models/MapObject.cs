
/*
 * Base map object: its own id plus the id of a parent.
 */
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
