/*
 * Registers a smart factory that builds BattlePrepareModel instances for IBattlePrepareModel
 * requests.
 */
using Core;
using Data;
using Game;
using GameGUI;
using GameGUI.Windows;
using Server;

namespace GameGUI.Windows
{
	public class BattlePrepareModelServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISmartFactory<IBattlePrepareModel>, SmartFactory<IBattlePrepareModel, BattlePrepareModel>>();
		}
	}
}
