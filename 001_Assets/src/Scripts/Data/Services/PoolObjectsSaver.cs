/*
 * Keeps pool object data in memory, keyed by region name and then by object name, so pooled
 * objects can be restored when a region is built again. Saving with the same keys replaces the
 * earlier entry. Lookups return null when either key is missing, and shutdown drops all data.
 */
using System.Collections.Generic;
using Game.MapObjects.Data;

public class PoolObjectsSaver : IPoolObjectsSaver
{
    private Dictionary<string, Dictionary<string, PoolObjectData>> _poolObjects = new Dictionary<string, Dictionary<string, PoolObjectData>>();

    /// <summary>
    /// The inner dictionary for a region is created on the first save for that region.
    /// </summary>
    public void saveObjectData(string regionName, string name, PoolObjectData data)
    {
        Dictionary<string, PoolObjectData> dictionary = null;
        if(!_poolObjects.ContainsKey(regionName))
        {
            dictionary = new Dictionary<string, PoolObjectData>();
            _poolObjects.Add(regionName, dictionary);
        }
        else
        {
            dictionary = _poolObjects[regionName];
        }

        if(dictionary.ContainsKey(name))
        {
            dictionary[name] = data;
        }
        else
        {
            dictionary.Add(name, data);
        }
    }

    /// <summary>
    /// TryGetValue leaves objectData null when the name is absent.
    /// </summary>
    public PoolObjectData getObjectData(string regionName, string name)
    {
        if (!_poolObjects.ContainsKey(regionName))
        {
            return null;
        }

        PoolObjectData objectData;
        _poolObjects[regionName].TryGetValue(name, out objectData);
        return objectData;
    }

    public void shutdown()
    {
        foreach (var dictionary in _poolObjects.Values)
        {
            dictionary.Clear();
        }

        _poolObjects.Clear();
    }
}
