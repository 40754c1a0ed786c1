/*
 * Registers TechTreeModel as the IoC implementation of ITechTreeModel.
 */
using Core;
using UnityEngine;

namespace Game.TechTree
{
    public class TechTreeServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
        {
			ioc.register<ITechTreeModel, TechTreeModel>();
		}
	}
}
