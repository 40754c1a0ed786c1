/*
 * Region model set up for a region mission id. It converts that id to a region id, returns map
 * objects by name, saves and reads their pool data, and saves the player's state and mission
 * parameters locally so they can be pushed later.
 */
namespace Game.Mission {
    using System;

    using MapObjects.Data;
    using Data.GameObjects;
    using Data;



    public interface IRegionModel {
        event Action<string> onObjectUpdated;

        void init(string regionMissionId);
        string toRegionId(string regionMissionId);
        MapObject getObject(string objectName);
        void saveObjectData(string objectName, PoolObjectData poolData);
        PoolObjectData getPoolData(string objectName);
        MissionExtra getPlayerState();
        void savePlayerCurrentMission();
        void saveCurrentMissionParametersLocal(MissionExtra cameraPosition);
        void pushSavedMissionParameters();
    }
}
