/*
 * Registers TechTreeLibrary as the IoC implementation of ISimpleLibrary<TechTree>.
 */
using Core;
using UnityEngine;
using Platform.Storage;

namespace Game.TechTree
{
	public class TechTreeLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<TechTree>, TechTreeLibrary>();
		}
	}
}
