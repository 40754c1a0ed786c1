using Game.MapObjects.Data;

// Хранит состояние объектов пулов региона между заходами в регион
public interface IPoolObjectsSaver
{
    /// <summary>
    /// Data is keyed by the region name and the object name together, so the same pair reads it
    /// back.
    /// </summary>
    void saveObjectData(string regionName, string name, PoolObjectData data);
    PoolObjectData getObjectData(string regionName, string name);
}
