/*
 * Registers MapObjectAggregator with the IoC container as the implementation behind
 * IMapObjectAggregator.
 */
using Core;
using Data;
using Game.MapObjects.Data;
using Game.MapObjects.Library;
using Platform.Storage;
using UnityEngine;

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
