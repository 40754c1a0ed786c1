using Common.Table;
using Core;
using Core.EventDispatcher;
using Data;
using Data.GUIClass;
using Data.Wallet;
using Game;
using Game.State.RequiredMissionsReward;
using GameGUI;
using GameGUI.Windows;
using Interfaces;
using Interfaces.GameGUI;
using Server;
using Server.BillingService;
using Util;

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
