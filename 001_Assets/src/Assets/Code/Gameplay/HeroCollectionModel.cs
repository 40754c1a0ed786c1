using Core;
using Data;
using Data.GameObjects;
using Game.HeroManagement;
using UnityEngine;
using Common;
using Data.JsonConfigs;

namespace Game.HeroCollection
{
	public class HeroCollectionModelReg : IServiceInitializer {
		public void registerServices(IIoC ioc) {
			ioc.register<IHeroCollectionModel, HeroCollectionModel>();
		}
	}
}
