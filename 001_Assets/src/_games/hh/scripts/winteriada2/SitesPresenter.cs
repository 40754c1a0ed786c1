/*
 * Connects a sites model to a SitesWindow. The constructor creates the model, loads and shows the
 * window, and wires view events to model calls. When the view is ready the page is filled for the
 * first time, when it is shown the model is initialized, and every model update refills the list.
 * Closing disposes the model, unsubscribes the presenter and clears two notification types. Attack
 * and claim requests go to the model, with callbacks that hide or close the window.
 */
using System;
using UnityEngine;
using Game.PvP.Building;
using Game.PvP;
using Platform;
using GameGUI.Notification;

namespace GameGUI.Windows.Sites
{
	public class SitesPresenter : IDisposable
	{
		private const string LogTag = "SitesPresenter";

		private readonly ILog _log;
		private readonly ISitesModel _sitesModel;
		private readonly ISitesView _sitesView;

		private readonly Game.Mission.IRegionTransporter _regionTransporter;

		public SitesPresenter(IGUIManager guiManager, ILog log, IGUINotificationAggregator notificationAggregator, ISmartFactory<ISitesModel> sitesModelFactory, Game.Mission.IRegionTransporter regionTransporter)
		{
			_log = log;
			_regionTransporter = regionTransporter;

			_sitesModel = sitesModelFactory.create() as ISitesModel;
			_sitesView = guiManager.loadWindow<SitesWindow>();

			_sitesModel.onSiteUpdated += updatePage;

			_sitesView.onTransportToBuilding += transportToPvpBuilding;
			_sitesView.onAttackPvPBuilding += onAttackPvPBuildingHandler;
			_sitesView.onClaimReward += onClaimRewardHandler;

			_sitesView.onClosed += _ => {
				_sitesModel.Dispose();
			};

			_sitesView.onReadyOnce += _ => {
				updatePage();
			};

			// Model init waits until the view is shown; results arrive later through
			// onSiteUpdated.
			_sitesView.onShown += _ => {
				_sitesModel.init();
			};

			(_sitesView as IGUIView).show();

			_sitesView.onClosed += _ => {
				Dispose();
			};

			_sitesView.onClosed += _ => {
				notificationAggregator.removeNotifications(NotificationType.PvPBuildingNew);
			};

			_sitesView.onClosed += _ => {
				notificationAggregator.removeNotifications(NotificationType.PvPBuildingToCapture);
			};
		}

		public void Dispose()
		{
			_sitesModel.onSiteUpdated -= updatePage;
		}

		public void transportToPvpBuilding(string buildingType)
		{
			// The window is closed and the watcher created only when transport succeeds; the
			// watcher later reopens the sites list when the PvP building window closes.
			if (_regionTransporter.transportToPvpBuilding(buildingType))
			{ 
				(_sitesView as IGUIDialog).close(true, true);
				Core.IoCHelper.instantiate<SiteWindowWatcher>();
			}
		}

		public void updatePage()
		{
			_log.Log(LogTag, "Updating pvp buildings list");
			_sitesView.replace(_sitesModel.sites);
		}

		public void onAttackPvPBuildingHandler(string buildingName)
		{
			_log.LogFormat(LogTag, "Attacking building {0}", buildingName);
			_sitesModel.attackPvPBuilding(buildingName, onAttackDone, onBattleStarted, onAttackError);
		}

		public void onClaimRewardHandler(string buildingName, Action<Game.Auxiliary.RecompenseHelper> onDone)
		{
			_log.LogFormat(LogTag, "Claim reward {0}", buildingName);
			_sitesModel.claimReward(buildingName, onDone, PvPBuildingHelper.onError);
		}

		/// <summary>
		/// A finished attack only hides the window, while a started battle or an error closes it.
		/// </summary>
		private void onAttackDone()
		{
			_sitesView.hide();
		}

		private void onBattleStarted()
		{
			(_sitesView as IGUIView).close();
		}

		private void onAttackError(string err)
		{
			(_sitesView as IGUIView).close();
			PvPBuildingHelper.onError(err);
		}
	}
}
