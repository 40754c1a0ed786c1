using Game.MapObjects.Data;
using Game.Mission;

// Считает, сколько ежедневных сундуков региона доступно в текущем периоде
public interface IChestsController
{
    /// <summary>
    /// Works on the region's pooled chest objects, with the mission wrapper passed alongside.
    /// </summary>
    bool updateChestsData(MapObjectPooled<MapObjectChest> objects, string regionId, MissionWrapper missionWrapper);
}
