/*
 * Server model that returns a map object by name within a region mission and reports updated
 * object names.
 */
namespace Game.MapObjects {
    using System;

    using GameGUI.Windows.Events;
    using Data;
    using MapObjects;
    using MapObjects.Data;
    using Requirements;



    public interface IMapObjectAggregator : IServerModel, IDisposable {
        event Action<string> onObjectUpdated;

        MapObject getObject(string objectName, string regionMissionId);
    }
}
