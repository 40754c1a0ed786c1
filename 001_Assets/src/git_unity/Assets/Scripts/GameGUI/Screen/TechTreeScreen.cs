/*
 * Screen showing a ship's tech tree, team and info window, either for the player's own ship or as
 * a locked view. setShipInfo supplies the data, creates the info window on its first call and
 * refreshes it on every call. While the view is not locked it follows the model's ship updates,
 * which feed the player's current tech tree back into setShipInfo. The info window's close button
 * returns to the previous screen, and its rename request goes to the model.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game.Stat;
using Game.TechTree;
using GameGUI.Windows.TechTree;
using GameGUI.ScreenManagement;
using UnityEngine;

namespace GameGUI
{
	public class TechTreeScreen : GUIScreen
	{
		public Action onSetTechTree;
		public ShipCameraController currentCameraController;
		public ShipCameraController[] cameraControllers;
		
		private bool _isReopen;
		
		private ShipInfoWindow _shipInfoWindow;
		
		private bool _isInited;
		
		#region injects
		
		private readonly LazyInjection<ITechTreeModel> _techTreeModel = new LazyInjection<ITechTreeModel>();
		private readonly LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();
		
		#endregion
		
		public override UIMode uiMode { get { return UIMode.None; } }
		
		public GOTechTree techTree { get; protected set; }
		
		public bool isLocked { get; protected set; }
		
		public List<GOMissionHero> team { get; protected set; }
		
		/// <summary>
		/// Opens the screen on the model's current ship with the player's tech tree and defenders
		/// team; the team stays null when the defenders or their team are missing.
		/// </summary>
		public static void openPlayerShip()
		{
			var techTreeModel = TheGame.ioc.getClass<ITechTreeModel>();
			var playerState = TheGame.ioc.getClass<Game.IPlayerState>();
			var guiManager = TheGame.ioc.getClass<IGUIManager>();
			
			var team = playerState.state.defenders == null ||
			           playerState.state.defenders.team == null
				           ? null
				           : playerState.state.defenders.team.ConvertAll<GOMissionHero>(e => e);
			
			guiManager.openScreen<TechTreeScreen>(techTreeModel.currentShip, 
				delegate(TechTreeScreen screen)
				{
					screen.setShipInfo(playerState.state.tech_tree, team);
				});
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			var screenManager = TheGame.ioc.getClass<ScreenManagement.IScreenManager>();
			// Uses the camera controller named after the current screen's environment scene in
			// place of the default one; with no match the default stays active.
			var cameraController = Array.Find(cameraControllers,
				controller => controller.name == screenManager.currentScreen.environmentScene);
			
			if (cameraController != null)
			{
				currentCameraController.gameObject.SetActive(false);
				cameraController.gameObject.SetActive(true);
			}
		}
		
		protected override void OnDestroy()
		{
			_techTreeModel.instance.onShipUpdate -= updateShip;
		}
		
		public void setShipInfo(GOTechTree _techTree, List<GOMissionHero> _team, bool _isLocked = false)
		{
			techTree = _techTree;
			team = _team;
			
			isLocked = _isLocked;
			
			// Unsubscribing every time keeps repeated calls from adding updateShip twice; locked
			// views do not follow model updates.
			_techTreeModel.instance.onShipUpdate -= updateShip;
			if (!isLocked)
			{
				_techTreeModel.instance.onShipUpdate += updateShip;
			}
			
			if (!_isInited)
			{
				init();
			}
			
			// Needs _shipInfoWindow, so init must already have run.
			updateShipWindow();
			
			if (onSetTechTree != null)
			{
				onSetTechTree();
			}
		}
		
		public void openUpgradeBuff(string buff_name)
		{
			// A new presenter is created on each call.
			var techTreePresenter = Core.IoCHelper.instantiate<TechTreePresenter>();
			techTreePresenter.updateUpgradeWindow(buff_name, techTree, isLocked);
		}
		
		private void init()
		{
			_shipInfoWindow = guiManager.instance.loadWindow<ShipInfoWindow>();
			_shipInfoWindow.show();
			_shipInfoWindow.onCloseButton += guiManager.instance.openPreviousScreen;
			_shipInfoWindow.tryChangeName += changeCustomName;
			_isInited = true;
		}
		
		/// <summary>
		/// Reapplies the player's current tech tree with the same team; the default unlocked flag
		/// keeps the subscription in place.
		/// </summary>
		private void updateShip()
		{
			setShipInfo(_playerState.instance.state.tech_tree, team);
		}
		
		private void updateShipWindow()
		{
			_shipInfoWindow.setLocked(isLocked);
			var shipName = techTree.ship_name;
			// With no custom name the ident is shown instead, and the second argument tells the
			// window that the custom name is empty.
			_shipInfoWindow.changeShipName(string.IsNullOrEmpty(shipName) ? techTree.ident : shipName, string.IsNullOrEmpty(shipName));
			_shipInfoWindow.changeShopVisible(!isLocked);
		}
		
		private void changeCustomName(string name)
		{
			_techTreeModel.instance.changeShipName(name);
			// Updates the window right away, without waiting for a ship update from the model.
			_shipInfoWindow.changeShipName(name);
		}
	}
}
