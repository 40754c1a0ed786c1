/*
 * Registers HeroCollectionModel as the IHeroCollectionModel implementation with the IoC container
 * during service initialization.
 */
using Core;
using Data;
using Data.GameObjects;
using UnityEngine;
using Common;

namespace Game.HeroCollection
{
	public class HeroCollectionModelReg : IServiceInitializer {
		public void registerServices(IIoC ioc) {
			ioc.register<IHeroCollectionModel, HeroCollectionModel>();
		}
	}
}
