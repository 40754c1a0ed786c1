using Core;
using Data;
using Game.MapObjects.Data;
using Game.MapObjects.Library;
using Data.Info;
using GameMath;
using Platform.Storage;
using UnityEngine;
using Beacon = Game.MapObjects.Data.Beacon;

namespace Game.MapObjects
{
    public class MapObjectAggregatorServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<IMapObjectAggregator, MapObjectAggregator>();
        }
    }
}
