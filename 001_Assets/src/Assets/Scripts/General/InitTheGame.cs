/*
 * Runs the first-start setup. It tags statistics with the project of the current server
 * configuration, then starts a home-thread coroutine. That coroutine registers AppsFlyer as a
 * partner source, initializes AppsFlyer, Facebook, Firebase and Unity Analytics one frame apart,
 * and finally pushes the bootstrap screen.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Data.Settings;
using Game;
using Game.Stat;
using GameGUI;
using GameGUI.ScreenManagement;
using Platform;
using Platform.SocialStuff;
using Platform.Storage;
using Thirdparty;
using UnityEngine;

namespace Initializers
{
	public static class InitTheGame
	{
		[InitOnFirstStartHomeThread]
		public static void init()
		{
			ISettings settings = TheGame.ioc.getClass<ISettings>();
			IHomeThreadHelper homeThread = TheGame.ioc.getClass<IHomeThreadHelper>();

			IStat stat = TheGame.ioc.getClass<IStat>();
			stat.setProject(settings.serverConfigurations.configurations[settings.serverConfigurationName].statProjectName);
			InitStatHelper.init();

			homeThread.executeCoroutine(initCoroutine());
		}

		private static IEnumerator initCoroutine()
		{
			IScreenManager screenManager = TheGame.ioc.getClass<IScreenManager>();
			IAppsFlyerPirates appsflyer = TheGame.ioc.getClass<IAppsFlyerPirates>();

			PartnerHelper.init();
			PartnerHelper.addNewPartner(appsflyer as IPartnerSource);

			Debug.Log("!!! Init Appsflyer !!!");
			appsflyer.init();
			// Each yield return null waits one frame, so the SDK initializations run on successive
			// frames and bootstrap opens only after all four have run.
			yield return null;
			Debug.Log("!!! Init FB !!!");
			FacebookInitialization.init();
			yield return null;
			Debug.Log("!!! Init Firebase !!!");
			FirebaseInitialization.init();
			yield return null;
			Debug.Log("!!! Init UnityAnalytics !!!");
			UnityAnalyticsInitialization.init();
			yield return null;
			Debug.Log("!!! Open bootstrap!!!");
			screenManager.pushScreen("bootstrap", string.Empty);
		}
	}
}
