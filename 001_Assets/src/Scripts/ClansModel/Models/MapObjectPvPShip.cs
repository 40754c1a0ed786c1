
/*
 * Ship map object that also carries PvP ship data.
 */
namespace Game.MapObjects.Data
{
    public class MapObjectPvPShip : MapObjectShip
    {
        public PvPShipWrapper shipData;

        public MapObjectPvPShip()
        {
        }
    }
}
