using System;
using System.Collections.Generic;
using Server;
using Game.Auxiliary;
using Game.PvP.Building;
using GameGUI.Windows.PVPBuilding;
using Data.Server;
using Data.Server.Mission;
using GameGUI;
using Game.MapObjects.Data;
using Game.Battle;
using Game.Requirements;
using GameGUI.Windows;
using Core;
using Game.Cameras;
using Data.GameObjects;
using Server.Auxiliary;
using Common;
using Game.Quest;
using GameGUI.ScreenManagement;
using Data;

namespace Game.Mission
{
	/// <summary>
	/// Handles clicks on map objects by sending each one to a handler for its concrete type, and
	/// keeps a single current interaction that is cleared when a stop event arrives or the player
	/// changes screen or environment region. Listeners are subscribed in the constructor and are
	/// never removed here.
	/// </summary>
	public class RegionObjectsInteractor : IRegionObjectsInteractor
	{
		private const string LogTag = "RegionObjectsInteractor";

		/// <summary>
		/// Screen shown when the current interaction started. stopPreviousInteraction compares it
		/// with the newly ready screen to decide whether the interaction is stale.
		/// </summary>
		private GameGUI.IGUIScreen _lastInteractionScreen;

		/// <summary>
		/// Environment region at interaction start. Any later change of region ends the
		/// interaction, even if the screen type stays the same.
		/// </summary>
		private string _lastEnvironmentRegion;

		private readonly ISmartFactory<Game.PvP.Building.IPvPBuildingModel> _pvpBuildingModelFactory;

		private readonly ISimpleLibrary<Game.PvP.Building.PvPBuildingTemplate> _pvpBuildingLibrary;

		private readonly Core.IEventDispatcher _eventDispatcher;

		private readonly IInteractChecker _interactChecker;

		private readonly GameGUI.ScreenManagement.IScreenManager _screenManager;

		private readonly ISceneObjects _sceneObjects;

		private readonly Server.Auxiliary.IClientWithUI _clientWithUI;

		private readonly Data.ILocalization _localization;

		private readonly IGameEffects _gameEffects;

		private readonly IPlayerState _playerState;

		private readonly GameGUI.IGUIManager _guiManager;

		private readonly Server.IServer _server;

		private readonly ILog _log;

		private readonly LazyInjection<IGameModeWatcher> _gameModeWatcher = new LazyInjection<IGameModeWatcher>();

		/// <summary>
		/// Null when nothing is being interacted with. sceneObjectInteract sets it and
		/// stopInteraction clears it.
		/// </summary>
		public Game.MapObjects.Data.MapObject currentInteraction { get; private set; }

		public RegionObjectsInteractor(ISmartFactory<Game.PvP.Building.IPvPBuildingModel> pvpBuildingModelFactory, ISimpleLibrary<Game.PvP.Building.PvPBuildingTemplate> pvpBuildingLibrary, IInteractChecker interactChecker, Core.IEventDispatcher eventDispatcher, GameGUI.ScreenManagement.IScreenManager screenManager, ISceneObjects sceneObjects, Server.Auxiliary.IClientWithUI clientWithUI, Data.ILocalization localization, IGameEffects gameEffects, IPlayerState playerState, GameGUI.IGUIManager guiManager, Server.IServer server, ILog log)
		{
			_pvpBuildingModelFactory = pvpBuildingModelFactory;
			_pvpBuildingLibrary = pvpBuildingLibrary;
			_eventDispatcher = eventDispatcher;
			_interactChecker = interactChecker;
			_screenManager = screenManager;
			_sceneObjects = sceneObjects;
			_clientWithUI = clientWithUI;
			_localization = localization;
			_gameEffects = gameEffects;
			_playerState = playerState;
			_guiManager = guiManager;
			_server = server;
			_log = log;
			// This event is raised by this class's own window-close handlers (PvP building locked
			// window, region window), so closing those windows ends the interaction.
			_eventDispatcher.addEventListener("interact_with_zoomed_stop", stopInteraction);
			// Every ready screen is checked, so switching between global map and region view drops
			// an interaction left over from the previous view.
			_eventDispatcher.addEventListener("screen_ready", stopPreviousInteraction);
		}

		public event Action<Game.MapObjects.Data.MapObject> onInteracted;

		public event Action<Game.MapObjects.Data.MapObject> onStoppedInteract;

		public bool sceneObjectInteract(Game.MapObjects.Data.MapObject data, Data.Position4D position)
		{
			if (data == null)
			{
				_log.LogError("RegionObjectsInteractor", "empty data!");
				return false;
			}
			if (!_interactChecker.canInteract(data.id))
			{
				_log.LogFormat("RegionObjectsInteractor", "_interactChecker didn't allow interaction with '{0}'", data.id);
				return false;
			}
			// The chain stops at the first tryCast that returns true. The chest handler also needs
			// the click position, so it is wrapped in a lambda that captures it. If every cast
			// fails, the method returns before any interaction state is recorded.
			if (!global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectPvPBuilding>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectEncounter>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectPvPShip>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectShip>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectChest>(data, delegate(Game.MapObjects.Data.MapObjectChest casted)
				{
					onClick(casted, position);
				}) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectWeekly>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectBoss>(data, onClick) && !global::Common.Utils.tryCast<Game.MapObjects.Data.MapObjectRegion>(data, onClick))
			{
				_log.LogErrorFormat("RegionObjectsInteractor", "unknown data type '{0}' in sceneObjectInteract()", data.GetType().Name);
				return false;
			}
			// Only these types zoom the camera toward the object. Chest and weekly objects are
			// handled without moving the camera.
			if (data is Game.MapObjects.Data.MapObjectPvPBuilding || data is Game.MapObjects.Data.MapObjectEncounter || data is Game.MapObjects.Data.MapObjectRegion || data is Game.MapObjects.Data.MapObjectPvPShip || data is Game.MapObjects.Data.MapObjectShip || data is Game.MapObjects.Data.MapObjectBoss)
			{
				_sceneObjects.playerCamera.animateChangePosition(position, 1f, null, TargetScreenPosition.RightZoomed);
			}
			// The handler above has already run, but currentInteraction is only set here. Code
			// running synchronously inside a handler therefore still sees the previous
			// interaction.
			_lastInteractionScreen = _guiManager.currentScreen;
			_lastEnvironmentRegion = _gameModeWatcher.instance.environmentRegion;
			currentInteraction = data;
			if (this.onInteracted != null)
			{
				this.onInteracted(data);
			}
			_log.LogFormat("RegionObjectsInteractor", "interaction with '{0}' of '{1}' started", data.id, data.GetType().Name);
			// A chest interaction is opened and closed in the same call, so listeners get
			// onInteracted and then onStoppedInteract at once. The reward itself arrives later in
			// the server callback.
			if (data is Game.MapObjects.Data.MapObjectChest)
			{
				stopInteraction();
			}
			return true;
		}

		/// <summary>
		/// Adapter with the signature the event dispatcher expects; the event argument is ignored.
		/// </summary>
		private void stopInteraction(object dummy)
		{
			stopInteraction();
		}

		public void stopInteraction()
		{
			// Repeated stop events are harmless: with no current interaction, nothing is raised or
			// logged.
			if (currentInteraction == null)
			{
				return;
			}
			Game.MapObjects.Data.MapObject obj = currentInteraction;
			// Cleared before the event is raised, so a listener that calls stopInteraction again,
			// or starts a new interaction, does not trigger a second stop for this object.
			currentInteraction = null;
			if (this.onStoppedInteract != null)
			{
				this.onStoppedInteract(obj);
			}
			_log.LogFormat("RegionObjectsInteractor", "interaction with '{0}' stopped", obj.id);
		}

		private void stopPreviousInteraction(object dummy)
		{
			IGUIScreen currentScreen = _guiManager.currentScreen;
			// True when going from a region screen to the global map or the reverse. Example: the
			// interaction began on RegionScreen and GlobalMapScreen is now ready, so it is
			// stopped. Moving between two screens of the same kind only stops it if the
			// environment region differs.
			bool flag = (currentScreen is GlobalMapScreen && _lastInteractionScreen is RegionScreen) || (currentScreen is RegionScreen && _lastInteractionScreen is GlobalMapScreen);
			if (flag || _gameModeWatcher.instance.environmentRegion != _lastEnvironmentRegion)
			{
				stopInteraction();
			}
		}

		private void onClick(Game.MapObjects.Data.MapObjectPvPBuilding data)
		{
			// Nonzero state: the building is loaded through a new model before the window opens.
			// Zero state: a locked window is built locally from library templates with no server
			// request.
			if (data.state != 0)
			{
				Game.PvP.Building.IPvPBuildingModel pvpBuildingModel = _pvpBuildingModelFactory.create() as Game.PvP.Building.IPvPBuildingModel;
				pvpBuildingModel.buildingType = data.id;
				pvpBuildingModel.pvpBuildingPreview(delegate
				{
					GameGUI.Windows.PVPBuilding.PVPBuildingWindow buildingWindow = _guiManager.loadWindow<GameGUI.Windows.PVPBuilding.PVPBuildingWindow>();
					GameGUI.Windows.PVPBuilding.PvPBuildingPresenter buildingPresenter = IoCUtility.instantiateWithDependencies<GameGUI.Windows.PVPBuilding.PvPBuildingPresenter>(TheGame.ioc, buildingWindow, pvpBuildingModel);
					buildingWindow.presenter = buildingPresenter;
					buildingWindow.onShow += delegate
					{
						buildingPresenter.updatePreviewPage();
					};
					buildingWindow.show();
				}, delegate(string error)
				{
					Game.PvP.Building.PvPBuildingWrapper lastState = pvpBuildingModel.lastState;
					if (lastState != null && lastState.building != null && lastState.building.building_data != null)
					{
						lastState.building.building_data.closed = true;
					}
					GameGUI.Windows.PVPBuilding.PVPBuildingWindow buildingWindow = _guiManager.loadWindow<GameGUI.Windows.PVPBuilding.PVPBuildingWindow>();
					GameGUI.Windows.PVPBuilding.PvPBuildingPresenter buildingPresenter = IoCUtility.instantiateWithDependencies<GameGUI.Windows.PVPBuilding.PvPBuildingPresenter>(TheGame.ioc, buildingWindow, pvpBuildingModel);
					buildingWindow.presenter = buildingPresenter;
					buildingWindow.onShow += delegate
					{
						buildingPresenter.updatePreviewPage();
					};
					buildingWindow.show();
					_log.LogErrorFormat("RegionObjectsInteractor", error);
				});
			}
			else
			{
				Game.PvP.Building.PvPBuildingTemplate item = _pvpBuildingLibrary.itemById(data.id);
				GameGUI.Windows.PVPBuilding.PVPBuildingWindow pVPBuildingWindow = _guiManager.loadWindow<GameGUI.Windows.PVPBuilding.PVPBuildingWindow>();
				// In this locked branch, closing the window raises the stop event and so ends the
				// interaction.
				pVPBuildingWindow.onClosing += delegate
				{
					_eventDispatcher.executeEventImmediately("interact_with_zoomed_stop");
				};
				// The displayed object is the template's inheritor when one is set. Example: for
				// id "a" with inheritor "b", the title and buildingObjectId use "b", while
				// buildingId stays "a".
				string objectId = (string.IsNullOrEmpty(item.inheritor) ? data.id : item.inheritor);
				string _;
				// Looks for a template whose inheritor is this building's id. If one is found, its
				// level requirement is shown on the lock button instead of this template's own.
				Game.PvP.Building.PvPBuildingTemplate item2 = _pvpBuildingLibrary.find((Game.PvP.Building.PvPBuildingTemplate buildingTemplate) => buildingTemplate.inheritor == data.id, out _);
				pVPBuildingWindow.buildingId = data.id;
				pVPBuildingWindow.buildingObjectId = objectId;
				pVPBuildingWindow.ownerProfileVisible = false;
				pVPBuildingWindow.setTitle(objectId);
				pVPBuildingWindow.setTroopList(GOHeroUnknown.getThree());
				pVPBuildingWindow.setRewards(BonusesHelper.addBonuses(item.rewards), null);
				pVPBuildingWindow.progressValue = 0;
				pVPBuildingWindow.progressBarText = TimeFormatter.formatTimeLong(item.rewards_duration);
				string text = string.Format(_localization.localizedOrKey("dialog/general/button/unlock_level"), (item2 == null) ? item.requirements.level() : item2.requirements.level());
				pVPBuildingWindow.lockMe(text, LockReason.Requirement);
				pVPBuildingWindow.show();
			}
		}

		private void onClick(Game.MapObjects.Data.MapObjectEncounter data)
		{
			// A non-active encounter only shows the encounter presenter, with no server call. An
			// active one makes sure its mission is started before the battle mediator is created.
			if (data.state != Game.MapObjects.Data.MapObjectEncounter.State.Active)
			{
				GameGUI.Windows.EncounterPresenter encounterPresenter = IoCHelper.instantiate<GameGUI.Windows.EncounterPresenter>();
				encounterPresenter.init(data);
				return;
			}
			startMissionOnServer(data.parentId, data.id, delegate
			{
				IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, data.id, new BattleFlowParameters());
			});
		}

		private void onClick(Game.MapObjects.Data.MapObjectPvPShip data)
		{
			GUIPvPShipBattleMediator gUIPvPShipBattleMediator = IoCHelper.instantiate<GUIPvPShipBattleMediator>();
			gUIPvPShipBattleMediator.initBattle(data.shipData, data.parentId, new BattleFlowParameters());
		}

		private void onClick(Game.MapObjects.Data.MapObjectShip data)
		{
			GUIBattleMediator gUIShipMediator = IoCHelper.instantiate<GUIBattleMediator>();
			gUIShipMediator.initBattle(BattleType.PvPShip, data.parentId, data.id, new BattleFlowParameters());
		}

		private void onClick(Game.MapObjects.Data.MapObjectChest data, Data.Position4D position)
		{
			// Sends an "open" mission action for the chest; the error callback does nothing.
			_server.sendMessage(new SMMissionAction(data.parentId, data.id, "open"), delegate(string _, Dictionary<string, object> message)
			{
				// Rewards are shown in the world only when no window is open or the gameplay
				// window is on top. Otherwise just a different sound is played.
				if (_guiManager.currentWindow == null || _guiManager.currentWindow is GameGUI.GameplayWindow)
				{
					AudioHelper.playGUISounds("coin");
					RecompenseHelper rewards = ServerMessageUtility.rewardFromUser(message);
					Data.Position4D position2 = position + new Data.Position4D(0f, 10f, 0f);
					RewardBlender.load().showWorld(position2.toVector(), rewards);
				}
				else
				{
					AudioHelper.playGUISounds("many_coin");
				}
			}, delegate
			{
			});
		}

		private void onClick(Game.MapObjects.Data.MapObjectWeekly data)
		{
			WeeklyQuestHelper.showWeekly(data);
		}

		private void onClick(Game.MapObjects.Data.MapObjectBoss data)
		{
			GUIBossMediator gUIBossMediator = IoCHelper.instantiate<GUIBossMediator>();
			gUIBossMediator.initBattle(data.eventId, new BattleFlowParameters());
		}

		private void onClick(Game.MapObjects.Data.MapObjectRegion data)
		{
			string regionMissionId = data.id;
			RegionInfoWindow regionWindow = _guiManager.loadWindow<RegionInfoWindow>();
			// Set when OK is pressed. Closing the window after OK then skips the stop event, so
			// the region stays the current interaction while the mission screen loads.
			bool entered = false;
			regionWindow.onOk += delegate
			{
				entered = true;
			};
			regionWindow.onOk += delegate
			{
				startMissionOnServer(data.parentId, regionMissionId, delegate
				{
					_gameEffects.showFader(false, null, delegate
					{
						_screenManager.setScreen(regionMissionId);
					}, !_screenManager.checkScreenEnvironmentLoaded(regionMissionId));
				});
			};
			regionWindow.onClosed += delegate
			{
				if (!entered)
				{
					_eventDispatcher.executeEventImmediately("interact_with_zoomed_stop");
				}
			};
			regionWindow.show(data);
		}

		/// <summary>
		/// Calls onReady at once when there is no parent mission or the mission is already in the
		/// active set. Otherwise it sends a start request under a UI block and calls onReady when
		/// the request succeeds; errors go to the message box.
		/// </summary>
		private void startMissionOnServer(string parentMissionid, string missionId, Action onReady)
		{
			if (string.IsNullOrEmpty(parentMissionid))
			{
				onReady();
			}
			else if (_playerState.state.missions.active?.ContainsKey(missionId) == true)
			{
				onReady();
			}
			else
			{
				_clientWithUI.sendWithUIBlock(new SMMissionStart(parentMissionid, missionId), delegate
				{
					onReady();
				}, GameGUI.MessageBoxWindow.showError);
			}
		}
	}
}
