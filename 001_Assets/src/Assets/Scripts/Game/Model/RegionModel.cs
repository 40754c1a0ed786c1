/*
 * Holds per-region state for the mission that opened the current region. It resolves a region id
 * from a mission id, reports the current mission remotely, and scopes map objects and pool data by
 * that mission id. Camera state is kept in one locally saved dictionary and can also be pushed to
 * a per-mission file. init must run first, because every other member uses the mission id and
 * dictionary it sets. The service initializers register RegionModel behind a factory and the
 * region objects interactor with the IoC container.
 */
using System;
using Core;
using Data;
using Game.MapObjects;
using Game.MapObjects.Data;
using Game.MapObjects.Library;
using System.Collections.Generic;

namespace Game.Mission
{
    public class IRegionModelServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<ISmartFactory<IRegionModel>, SmartFactory<IRegionModel, RegionModel>>();
        }
    }

    public class RegionModel : IRegionModel
    {
        private const string MissionExtraParameter = "missionExtra";
        private const string MissionExtraSaveFile = "mission_extra.json";
        private const string MissionPositionPath = "region_position_{0}";

        private readonly ISimpleLibrary<RegionTemplate> _regionsLibrary;
        private readonly IMapObjectAggregator _mapObjectsAggregator;
        private readonly IPoolObjectsSaver _poolObjectsSaver;
        private readonly IGameModel _gameModel;

        private string _regionMissionId;
        private MissionExtraDictionarySave _missionExtraDictionarySave;
        private Dictionary<string, MissionExtra> _missionExtraDictionary;

        /// <summary>
        /// The dictionary key for the current mission, for example "missionExtra-m1".
        /// </summary>
        private string _currentMissionKey => $"{MissionExtraParameter}-{_regionMissionId}";
        
        public RegionModel(ISimpleLibrary<RegionTemplate> regionsLibrary, IMapObjectAggregator mapObjectsAggregator, IPoolObjectsSaver poolObjectsSaver, IGameModel gameModel)
        {
            _regionsLibrary = regionsLibrary;
            _mapObjectsAggregator = mapObjectsAggregator;
            _poolObjectsSaver = poolObjectsSaver;
            _gameModel = gameModel;
        }
        
        /// <summary>
        /// Subscriptions are forwarded directly to the aggregator, so listeners hear about updates
        /// for objects of every region.
        /// </summary>
        public event Action<string> onObjectUpdated
        {
            add => _mapObjectsAggregator.onObjectUpdated+= value;
            remove => _mapObjectsAggregator.onObjectUpdated -= value;
        }

        public void init(string regionMissionId)
        {
            _regionMissionId = regionMissionId;
            var missionsDictionary = _gameModel.localLoad<MissionExtraDictionarySave>(MissionExtraSaveFile);
            _missionExtraDictionary = missionsDictionary != null && missionsDictionary.items != null
                ? missionsDictionary.items
                : new Dictionary<string, MissionExtra>();
            // The save wrapper holds the same dictionary instance, so entries added through
            // getCurrentMissionExtra are included the next time it is saved.
            _missionExtraDictionarySave = new MissionExtraDictionarySave
            {
                items = _missionExtraDictionary
            };
        }
       
        public string toRegionId(string regionMissionId)
        {
            // Linear scan over all regions, returning the key of the first region whose
            // opensMission matches, or null if none does.
            foreach (var key in _regionsLibrary.keys)
            {
                RegionTemplate regionTemplate = _regionsLibrary.itemById(key);
                if (regionTemplate.opensMission == regionMissionId)
                {
                    return key;
                }
            }
            return null;
        }

        public void savePlayerCurrentMission()
        {
            // The remote save is skipped when the stored value is already this mission, and also
            // when no mission id is set.
            if(_gameModel.remoteLoad("currentMission") == _regionMissionId)
                return;
            
            if (!string.IsNullOrEmpty(_regionMissionId))
            {
                _gameModel.remoteSave("currentMission", _regionMissionId);
            }
        }

        public void pushSavedMissionParameters()
        {
            if (!string.IsNullOrEmpty(_regionMissionId))
            {
                // Writes to a per-mission file such as "region_position_missionExtra-m1". This
                // also creates an empty entry in the dictionary if none existed yet.
                _gameModel.localSave(getCurrentMissionExtra(), string.Format(MissionPositionPath, _currentMissionKey));
            }
        }

        public MapObject getObject(string objectName)
        {
            return _mapObjectsAggregator.getObject(objectName, _regionMissionId);
        }

        public void saveObjectData(string objectName, PoolObjectData poolData)
        {
            _poolObjectsSaver.saveObjectData(_regionMissionId, objectName, poolData);
        }
        
        public PoolObjectData getPoolData(string objectName)
        {
            return _poolObjectsSaver.getObjectData(_regionMissionId, objectName);
        }

        public void saveCurrentMissionParametersLocal(MissionExtra state)
        {
            var missionExtra = getCurrentMissionExtra();
            // Only the camera position is copied. The whole dictionary, with every mission's
            // entry, is then saved to one file.
            missionExtra.cameraPosition = state.cameraPosition;
            _gameModel.localSave(_missionExtraDictionarySave, MissionExtraSaveFile);
        }

        public MissionExtra getPlayerState()
        {
            // The shared dictionary takes precedence. The per-mission file written by
            // pushSavedMissionParameters is only a fallback, and this can return null when neither
            // has data.
            return _missionExtraDictionary.ContainsKey(_currentMissionKey) ? 
                _missionExtraDictionary[_currentMissionKey] : 
                _gameModel.localLoad<MissionExtra>(string.Format(MissionPositionPath, _currentMissionKey));
        }
        
        private MissionExtra getCurrentMissionExtra()
        {
            // Creates the entry on demand, so later reads find the same object that callers
            // change.
            if (!_missionExtraDictionary.ContainsKey(_currentMissionKey))
            {
                _missionExtraDictionary.Add(_currentMissionKey, new MissionExtra());
            }

            return _missionExtraDictionary[_currentMissionKey];
        }
        
        private class MissionExtraDictionarySave
        {
            public Dictionary<string, MissionExtra> items;
        }
    }

    public class MissionExtra
    {
        /// <summary>
        /// The only state saved for each mission.
        /// </summary>
        public Position4D cameraPosition;
    }

    public class RegionObjectsInteractorServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<IRegionObjectsInteractor, RegionObjectsInteractor>();
        }
    }
}
