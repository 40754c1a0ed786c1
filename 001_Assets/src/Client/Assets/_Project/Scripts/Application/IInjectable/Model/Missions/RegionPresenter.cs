/*
 * Drives the map screen for one mission region by binding map data from the region model to scene
 * objects and their on-screen labels. Start builds two caches keyed by object name: fixed scene
 * objects, and items spawned into object pools. Model updates then flow back through
 * onObjectUpdated into those caches. Camera position and pooled item state are saved on a
 * repeating timer, on application quit, after each interaction and on destroy. The same component
 * also wires the screen's side buttons to their event models and dispatcher events, and keeps
 * their visibility and lock state in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game.HeroTaskEvent;
using Game.MapObjects.Data;
using Game.MapObjects.Labels;
using Game.Mercenary;
using Game.Requirements;
using GameGUI;
using GameGUI.Chat;
using GameGUI.Notification;
using GameGUI.Windows.Events;
using GameGUI.Windows.Mercenary;
using GameGUI.Windows.NewsFeed;
using GameGUI.Windows.TreasureHunt;
using Platform;
using Platform.App;
using UnityEngine;
using Server;
using Common;

namespace Game.Mission
{
	public class RegionPresenter : MonoBehaviour
	{
		const string LogTag = "RegionPresenter";
		/// <summary>
		/// Interval handed to the repeating timer that calls savePlayerAndPoolsState. The timer is
		/// only created on region screens, not on the global map.
		/// </summary>
		const int SAVE_STATE_INTERVAL = 20000;
		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		readonly LazyInjection<ITimer> _timer = new LazyInjection<ITimer>();
		readonly LazyInjection<GameGUI.IGUIManager> _guiManager = new LazyInjection<GameGUI.IGUIManager>();
		readonly LazyInjection<ISceneObjects> _sceneObjects = new LazyInjection<ISceneObjects>();
		readonly LazyInjection<IMissionHelper> _missionHelper = new LazyInjection<IMissionHelper>();
		readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();
		readonly LazyInjection<IChestsController> _chestController = new LazyInjection<IChestsController>();
		readonly LazyInjection<IApplicationBehaviour> _applicationBehaviour = new LazyInjection<IApplicationBehaviour>();
		readonly LazyInjection<IRegionObjectsInteractor> _regionObjectsInteractor = new LazyInjection<IRegionObjectsInteractor>();
		readonly LazyInjection<IServer> _server = new LazyInjection<IServer>();
		readonly LazyInjection<ITreasureHuntModel> _treasureHuntModel = new LazyInjection<ITreasureHuntModel>();
		readonly LazyInjection<INewsFeedModel> _newsFeedModel = new LazyInjection<INewsFeedModel>();
		readonly LazyInjection<IMercenaryModel> _mercenaryModel = new LazyInjection<IMercenaryModel>();
		readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		readonly LazyInjection<IEventHeroTaskModel> _eventHeroTaskModel = new LazyInjection<IEventHeroTaskModel>();
		[SerializeField]	Boss _bossLabelPrefab;
		[SerializeField]	Chest _chestLabelPrefab;
		[SerializeField]	MapObjects.Labels.Ship _shipLabelPrefab;
		[SerializeField] MapObjects.Labels.PvPShip _pvpShipLabelPrefab;
		[SerializeField]	Encounter _encounterLabelPrefab;
		[SerializeField]	PvPBuilding _pvpBuildingLabelPrefab;
		[SerializeField]	Weekly _weeklyLabelPrefab;
		[SerializeField]	Region _regionLabelPrefab;
		[SerializeField]	GameObject _lockedRegionText;
		[SerializeField]	ChatButton _chatBtn;
		[SerializeField]	ClanWarButton _clanWarBtn;
		[SerializeField]	GlobalEventButton _treasureHuntBtn;
		[SerializeField]	GlobalEventButton _mercBtn;
		[SerializeField]	GlobalEventButton _newsFeedBtn;
		[SerializeField]	GlobalEventButton _taskEventBtn;
		/// <summary>
		/// The screen found in the scene at Start. Its GameObject name becomes regionMissionId, and
		/// it supplies both the fixed scene objects and the object pools.
		/// </summary>
		RegionScreen _missionView;
		/// <summary>
		/// Fixed scene objects keyed by object name. Only objects that were active after their
		/// first update are kept here; each entry removes itself from the dictionary through its
		/// removal callback.
		/// </summary>
		Dictionary<string, SceneObjectRepresentation> _staticObjectsCache = new Dictionary<string, SceneObjectRepresentation>();
		/// <summary>
		/// Pooled items keyed by their data id. Entries are added by updatePoolContainerGeneric and
		/// drop out through their removal callback when a state change removes them.
		/// </summary>
		Dictionary<string, PoolObjectRepresentation> _poolObjectsCache = new Dictionary<string, PoolObjectRepresentation>();
		/// <summary>
		/// Pool containers keyed by the pool's own name, so an update for that name can refresh the
		/// whole pool.
		/// </summary>
		Dictionary<string, ObjectsPool> _poolCache = new Dictionary<string, ObjectsPool>();
		IRegionModel _regionModel;
		public string regionId { get; private set; }
		public string regionMissionId { get; private set; }
	    ITimerTask _savingState;


		/// <summary>
		/// The order matters: the model must be created and initialised with the mission id before
		/// any object lookups, and objects are built before the update handler is attached.
		/// </summary>
		void Start()
		{
			_missionView = SceneUtils.objectOfType<RegionScreen>();
			_regionModel = TheGame.ioc.getClass<ISmartFactory<IRegionModel>>().create() as IRegionModel;
			regionMissionId = _missionView.name;
			GOPlayer player = _playerState.instance.state;
			regionId = _regionModel.toRegionId(regionMissionId);
			_regionModel.init(regionMissionId);
			bool isRegionOpening = player.regions.regionOpened(regionId);

			GlobalMapScreen missionListScreen = _missionView as GlobalMapScreen;
			if (missionListScreen != null)
			{
				// Counts opened regions, leaving out the "opened" key and "region_0". For example,
				// the keys opened, region_0, region_1 and region_2 give a count of 2. A null
				// opened map gives 0.
				var countOpenedRegion = player.regions.opened == null
					? 0
					: (player.regions.opened.keys().filter((region) => { return region != "opened" && region != "region_0"; }))
					.Count;
				missionListScreen.setOpenedRegionCount(countOpenedRegion);
			}

			// Objects are only built on the global map or in a region the player has opened. A
			// locked region gets the FSATURATE shader keyword and the locked text instead, and
			// receives no object updates.
			if (missionListScreen != null || isRegionOpening)
			{
				initSceneObjects();
				initPoolObjects();
				_regionModel.onObjectUpdated += onObjectUpdated;
			}
			else
			{
				Shader.EnableKeyword("FSATURATE");
				_lockedRegionText.SetActive(true);
			}
			if (isRegionOpening)
			{
				_regionModel.savePlayerCurrentMission();
			}
			// Camera restore and periodic saving only apply to region screens, not the global map.
			// The timer handle is kept so OnDestroy can remove it.
			if (missionListScreen == null)
			{
				loadPlayerState();
				_savingState = _timer.instance.create(SAVE_STATE_INTERVAL, true, _ =>
								{
									savePlayerAndPoolsState();
								});
				_applicationBehaviour.instance.onQuit += savePlayerAndPoolsState;
			}
			IGUINotificationAggregator aggregator = TheGame.ioc.getClass<IGUINotificationAggregator>();
			aggregator.removeNotification(NotificationType.RegionNew, regionId);
			_eventDispatcher.instance.executeEvent("mission_loaded", regionMissionId);

			// Each handler is unsubscribed before it is subscribed, so only one copy stays
			// attached even if this setup runs against the same button again.
			_chatBtn.onChatClick -= openChat;
			_chatBtn.onChatClick += openChat;
			NotificationUtils.notifyMeAbout(_chatBtn.gameObject, NotificationType.Chat);
			_server.instance.onConnectionClose += serverConnectionClosed;

			_clanWarBtn.onAttack -= openShipBattleScreen;
			_clanWarBtn.onAttack += openShipBattleScreen;
			NotificationUtils.notifyMeAbout(_clanWarBtn.gameObject, NotificationType.ClanWar);

			_treasureHuntBtn.onSuccessClick -= onTreasureHunt;
			_treasureHuntBtn.onSuccessClick += onTreasureHunt;
			_treasureHuntBtn.initTooltip(_treasureHuntModel.instance, Requirement.Entity.level, Requirement.Entity.total_hero_weight);
			_treasureHuntModel.instance.onDataUpdate -= updateTreasureHuntButtonState;
			_treasureHuntModel.instance.onDataUpdate += updateTreasureHuntButtonState;
			updateTreasureHuntButtonState();

			NotificationUtils.notifyMeAbout(_treasureHuntBtn.gameObject, NotificationType.TreasureHuntReward);

			_newsFeedBtn.onSuccessClick -= onNewsFeed;
			_newsFeedBtn.onSuccessClick += onNewsFeed;
			_newsFeedModel.instance.onDataUpdate -= updateNewsFeedButtonState;
			_newsFeedModel.instance.onDataUpdate += updateNewsFeedButtonState;
			updateNewsFeedButtonState();
			NotificationUtils.notifyMeAboutNoCount(_newsFeedBtn.gameObject, NotificationType.NewsFeed);

			_mercBtn.onSuccessClick -= openMarket;
			_mercBtn.onSuccessClick += openMarket;
			_mercBtn.initTooltip(_mercenaryModel.instance, new Requirement.Entity[1]);
			_mercenaryModel.instance.onEventUpdate -= updateMercenaryButtonState;
			_mercenaryModel.instance.onEventUpdate += updateMercenaryButtonState;
			updateMercenaryButtonState();

			_taskEventBtn.onSuccessClick -= openTaskEvent;
			_taskEventBtn.onSuccessClick += openTaskEvent;
			_eventHeroTaskModel.instance.onEventUpdate -= updateEventHeroTaskButtonState;
			_eventHeroTaskModel.instance.onEventUpdate += updateEventHeroTaskButtonState;
			_eventHeroTaskModel.instance.onEventEnd -= endEventHeroTaskButtonState;
			_eventHeroTaskModel.instance.onEventEnd += endEventHeroTaskButtonState;
			_taskEventBtn.initTooltip(_eventHeroTaskModel.instance, new Requirement.Entity[1]);
			updateEventHeroTaskButtonState();
			NotificationUtils.notifyMeAboutNoCount(_taskEventBtn.gameObject, NotificationType.EventHeroTask);

			_eventDispatcher.instance.addEventListener("change_chatRooms_visible", updateChatButtonState);
			_eventDispatcher.instance.addEventListener("chat_enabled", chatButtonEnabled);
			// The chat button is enabled immediately if the player already meets the chat level.
			// Otherwise it waits for the "chat_enabled" event.
			if(player.level >= GameGUI.Windows.Chat.ChatHelper.chatData.req_level){
				chatButtonEnabled(null);
			}

			// Asks for the current clan war state right away, then listens for later changes. The
			// reply arrives through updateClanWarButtonVisible with an object[] payload.
			_eventDispatcher.instance.executeEventImmediately("clan_war_get_state");
			_eventDispatcher.instance.addEventListener("clan_war_state_change", updateClanWarButtonVisible);
		}

		/// <summary>
		/// Tears down in the reverse direction. Handlers are detached, the state is saved one last
		/// time and pushed through pushSavedMissionParameters, and the timer is removed. The three
		/// models are only touched when safeInstance returns an instance. The shader keyword is
		/// cleared whether or not it was set.
		/// </summary>
		void OnDestroy()
		{
			_staticObjectsCache.Clear();
			_regionModel.onObjectUpdated -= onObjectUpdated;
			_applicationBehaviour.instance.onQuit -= savePlayerAndPoolsState;
			_eventHeroTaskModel.instance.onEventUpdate -= updateEventHeroTaskButtonState;
			_eventDispatcher.instance.removeEventListener("clan_war_state_change", updateClanWarButtonVisible);
			_eventDispatcher.instance.removeEventListener("change_chatRooms_visible", updateChatButtonState);
			_eventDispatcher.instance.removeEventListener("chat_enabled", chatButtonEnabled);
			_server.instance.onConnectionClose -= serverConnectionClosed;
			savePlayerAndPoolsState();
			_regionModel.pushSavedMissionParameters();
			_timer.instance.remove(_savingState);
			if (_treasureHuntModel.safeInstance != null) {
				_treasureHuntModel.safeInstance.onDataUpdate -= updateTreasureHuntButtonState;
			}
			if (_newsFeedModel.safeInstance != null) {
				_newsFeedModel.safeInstance.onDataUpdate -= updateNewsFeedButtonState;
			}
			if (_mercenaryModel.safeInstance != null) {
				_mercenaryModel.safeInstance.onEventUpdate -= updateMercenaryButtonState;
			}
			Shader.DisableKeyword("FSATURATE");
		}

	    /// <summary>
	    /// For each fixed scene object that has model data, this builds a label and a
	    /// representation, then applies the data once. An object that is inactive after that first
	    /// update is neither cached nor made clickable, so later updates and touches for its name
	    /// find nothing.
	    /// </summary>
	    void initSceneObjects()
		{
			_staticObjectsCache = new Dictionary<string, SceneObjectRepresentation>();

			foreach (SceneObject sceneObject in _missionView.sceneObjects)
			{
				string objectName = sceneObject.name;
				MapObject objectData = _regionModel.getObject(objectName);
				if (objectData == null)
				{
					_log.instance.LogErrorFormat(LogTag, "no data for scene object with name '{0}'", objectName);
					continue;
				}
				// The removal callback captures objectName, so removing the representation deletes
				// exactly this cache entry.
				var staticItem = new SceneObjectRepresentation(sceneObject, createLabel(sceneObject, objectData), () => _staticObjectsCache.Remove(objectName));

				staticItem.update(objectData);
				if (staticItem.active)
				{
					sceneObject.onClick += () => sceneObjectTouched(staticItem.label);
					_staticObjectsCache.Add(objectName, staticItem);
				}
			}
		}

		/// <summary>
		/// Registers each pool that has model data and fills it with the pooled items that are
		/// currently visible. A pool with no data is logged and skipped, and later updates for its
		/// name are ignored.
		/// </summary>
		void initPoolObjects()
		{
			_poolObjectsCache = new Dictionary<string, PoolObjectRepresentation>();
			_poolCache = new Dictionary<string, ObjectsPool>();

			foreach (var pool in _missionView.sceneObjectsPool)
			{
				var objectName = pool.name;
				MapObject objectData = null;
				objectData = _regionModel.getObject(objectName);
				
				if (objectData == null)
				{
				    _log.instance.LogErrorFormat(LogTag, "no data for pool object '{0}'", objectName);
				    continue;
				}

				updatePoolContainer(pool, objectData);
				_poolCache.Add(objectName, pool);
			}
		}

		/// <summary>
		/// Public entry point for interacting with an object by name. Unlike sceneObjectTouched it
		/// skips the screen-range check and always interacts. It needs both model data and a cached
		/// representation, whose position is passed to the interactor, and it saves state
		/// afterwards.
		/// </summary>
		public void interact(string objectName)
		{
			MapObject objectData = _regionModel.getObject(objectName);

			if (objectData == null)
			{
				_log.instance.LogErrorFormat(LogTag, "no data exists for object with name '{0}' when tried to interact", objectName);
				return;
			}

			SceneObjectRepresentation representation = representationByObjectName(objectName);
			if (representation == null)
			{
				return;
			}

			_regionObjectsInteractor.instance.sceneObjectInteract(objectData, representation.position);
			savePlayerAndPoolsState();
		}

		void openChat() {
			var chat = IoCHelper.instantiate<ChatPresenter>();
			chat.showChat();
		}

		/// <summary>
		/// obj must be a boxed bool saying whether chat rooms are available. It is ignored while
		/// the button is inactive. A UI refresh is only broadcast when tryChangeChatState reports a
		/// change.
		/// </summary>
		void updateChatButtonState(object obj)
		{
			if (_chatBtn.isActive)
			{
				bool isChatAvalible = (bool)obj;
				var result = _chatBtn.tryChangeChatState(isChatAvalible, _server.instance.isServerActive(ServerType.Chat));
				if (result) {
					_eventDispatcher.instance.executeEventImmediately("interface_refresh", true);
				}
			}
		}

		/// <summary>
		/// Losing the chat server connection is treated as chat becoming unavailable. Other server
		/// types are ignored.
		/// </summary>
		void serverConnectionClosed(ServerType serverType)
		{
			if (serverType == ServerType.Chat)
			{
				updateChatButtonState(false);
			}
		}

		/// <summary>
		/// The event argument is ignored. The button is switched on, then its state is set from
		/// whether the chat model has any rooms.
		/// </summary>
		void chatButtonEnabled(object obj)
		{
			_chatBtn.isActive = true;
			_chatBtn.gameObject.SetActive(true);
			var chatModel = TheGame.ioc.getClass<Game.Chat.IChatModel>();
			updateChatButtonState(chatModel.isAnyRooms());
		}

		/// <summary>
		/// Does nothing when the clan is not at war. Otherwise it requests clan data and the user
		/// records for every player id in the war data, then opens the ship battle screen.
		/// </summary>
		void openShipBattleScreen()
		{
			var model = TheGame.ioc.getClass<Clan.ClanWar.IClanWarModel>();
			if (!model.isClanInWar)
			{
				return;
			}
			var players = model.getPlayersData();
			var keys = new List<string>(players.Keys);
			model.getClanData();
			var users = TheGame.ioc.getClass<IUsersLibrary>();
			users.getUsers(false, true, keys.ToArray());
			_guiManager.instance.openScreen<ShipBattle>();
		}

		void onNewsFeed()
		{
			IoCUtility.instantiateWithDependencies<NewsFeedPresenter>(TheGame.ioc);
		}

		/// <summary>
		/// A pending reward takes priority and shows the win presenter. When that closes, the hunt
		/// itself opens only if the reward is no longer pending, so a reward left unclaimed does
		/// not lead straight into the event list.
		/// </summary>
		void onTreasureHunt()
		{
			if (_treasureHuntModel.instance.hasCurrentReward())
			{
				var twp = IoCHelper.instantiate<TreasureHuntWinPresenter>();
				twp.onClose += () => {
					if (!_treasureHuntModel.instance.hasCurrentReward()) {
						openTreasureHunt();
					}
				};
				return;
			}
			openTreasureHunt();
		}

		/// <summary>
		/// Opens the hunt only when isEventsAvalible is true; otherwise the click has no effect.
		/// </summary>
		void openTreasureHunt()
		{
			if (_treasureHuntModel.instance.isEventsAvalible())
			{
				IoCHelper.instantiate<TreasureHuntPresenter>();
			}
		}

		/// <summary>
		/// Claiming comes first: with a claim available the reward window opens, even while the
		/// event is still active. The market list opens only when there is no claim and the event
		/// is active.
		/// </summary>
		void openMarket()
		{
			if (_mercenaryModel.instance.isClaimAvalible())
			{
				var merc = IoCHelper.instantiate<MercenaryPresenter>();
				merc.openRewardWindow();
				return;
			}

			if (_mercenaryModel.instance.isEventActive())
			{
				var merc = IoCHelper.instantiate<MercenaryPresenter>();
				merc.openMarketList();
			}
		}

		void openTaskEvent()
		{
			_taskEventBtn.unlockMe();
			var merc = IoCHelper.instantiate<EventHeroTaskPresenter>();
			merc.openEventHeroTask();
		}
	
		/// <summary>
		/// The payload is read by position: [0] visibility, [1] state, [2] player count, [3] clan
		/// points, [4] win flag and [5] enemy clan id. Fields [1] to [5] are only read when [0] is
		/// true. Either way, a UI refresh is broadcast afterwards.
		/// </summary>
		void updateClanWarButtonVisible(object obj)
		{
			var data = obj as object[];
			var visible = (bool)data[0];
			if (visible)
			{
				var state = (bool)data[1];
				var playersCount = (int)data[2];
				var clanPoints = (int)data[3];
				var win = (bool)data[4];
				var enemyClanId = data[5] as string;
				// The enemy tag is resolved lazily. It looks up the clan's name in the clans
				// library and falls back to the raw id when the clan is not listed.
				Func<string> enemyClanTag = () => {
					var library = TheGame.ioc.getClass<IClansLibrary>();
					return library.clans.clan_users_info.ContainsKey(enemyClanId)
						? library.clans.clan_users_info[enemyClanId].name
						: enemyClanId;
				};
				_clanWarBtn.gameObject.SetActive(true);
				_clanWarBtn.updateState(state, playersCount, clanPoints, win, enemyClanTag);
			}
			else
			{
				_clanWarBtn.gameObject.SetActive(false);
			}
			_eventDispatcher.instance.executeEventImmediately("interface_refresh", true);
		}

		/// <summary>
		/// Chooses a label prefab from the runtime type of the map data. Each tryCast that reports
		/// a match ends the chain. When none match, the error is logged and null is returned
		/// without any setup. Otherwise the label is named after the scene object, parented to the
		/// shared labels container and initialised. Its clicks are routed to sceneObjectTouched,
		/// and its visibility changes broadcast "otherui_refreshed".
		/// </summary>
		Label createLabel(SceneObject sceneObject, MapObject data)
		{
			Label result = null;

			// order is important and must be from the most specific to least specific

			// pvp building
			if (!Utils.tryCast<MapObjectPvPBuilding>(data, x => {
				result = Instantiate(_pvpBuildingLabelPrefab);
			}))
			// encounter
			if (!Utils.tryCast<MapObjectEncounter>(data, x => {
				result = Instantiate(_encounterLabelPrefab);
			}))
			// chest
			if (!Utils.tryCast<MapObjectChest>(data, x => {
				result = Instantiate(_chestLabelPrefab);
			}))

			// ship pvp
			if (!Utils.tryCast<MapObjectPvPShip>(data, x => {
				result = Instantiate(_pvpShipLabelPrefab);
			}))

			// ship wild
			if (!Utils.tryCast<MapObjectShip>(data, x => {
				result = Instantiate(_shipLabelPrefab);
			}))

			// boss
			if (!Utils.tryCast<MapObjectBoss>(data, x => {
				result = Instantiate(_bossLabelPrefab);
			}))

			// region
			if (!Utils.tryCast<MapObjectRegion>(data, x => {
				result = Instantiate(_regionLabelPrefab);
			}))
			if (!Utils.tryCast<MapObjectWeekly>(data, x => {
				result = Instantiate(_weeklyLabelPrefab);
			}))
			{
				_log.instance.LogErrorFormat(LogTag, "unknown data type '{0}' in createLabel()", data.GetType().Name);
				return result;
			}

			// The label keeps the scene object's name, because sceneObjectTouched uses label.name
			// to look up both the model data and the representation.
			result.name = sceneObject.name;
			result.transform.SetParent(SceneObjects.LabelsContainer.instance);

			result.transform.localScale = Vector3.one;
			result.transform.localPosition = new Vector3(-20000, 0, 0);

			result.init(sceneObject);
			result.onClick += sceneObjectTouched;
			result.onVisibleChange += () => { _eventDispatcher.instance.executeEvent("otherui_refreshed"); };
			return result;
		}

		/// <summary>
		/// Dispatches on the pooled element type and hands updatePoolContainerGeneric a visibility
		/// rule. Chests count as visible only when Active, while ships and PvP ships count when
		/// Active or Locked. Before pooling chests, this also passes the chest data to the chest
		/// controller along with the mission found for this object's id. Any other pooled type is
		/// logged and its pool is left unchanged.
		/// </summary>
		void updatePoolContainer(ObjectsPool poolObject, MapObject objectData)
		{
			// chests
			var dataChests = objectData as MapObjectPooled<MapObjectChest>;
			if (dataChests != null)
			{
				var mission = _missionHelper.instance.getMission(objectData.id);
				_chestController.instance.updateChestsData(dataChests, regionMissionId, mission);
				updatePoolContainerGeneric(poolObject, objectData, (MapObjectChest data) => data.state == MapObjectChest.State.Active);
				return;
			}

			// ships
			var dataShips = objectData as MapObjectPooled<MapObjectShip>;
			if (dataShips != null)
			{
				updatePoolContainerGeneric(poolObject, objectData, (MapObjectShip data) => data.state == MapObjectShip.State.Active || data.state == MapObjectShip.State.Locked);
				return;
			}

			// PvPShips
			var dataPvPShips = objectData as MapObjectPooled<MapObjectPvPShip>;
			if (dataPvPShips != null)
			{
				updatePoolContainerGeneric(poolObject, objectData, (MapObjectPvPShip data) => data.state == MapObjectShip.State.Active || data.state == MapObjectShip.State.Locked);
				return;
			}
			_log.instance.LogErrorFormat(LogTag, "unknown pooled type for pool object '{0}'", poolObject.gameObject.name);
		}

		/// <summary>
		/// For each pooled element, an item already in the cache is always updated and saved, even
		/// if it no longer passes the visibility rule, so that its update can remove it. An element
		/// that is not cached is only created when it is visible. For example, an uncached ship in
		/// Locked state is spawned, while one in any state other than Active or Locked is skipped.
		/// </summary>
		void updatePoolContainerGeneric<T>(ObjectsPool objectsPool, MapObject objectData, Func<T, bool> visible) where T : MapObject
		{
			foreach (var data in ((MapObjectPooled<T>)objectData).pooled)
			{
				PoolObjectRepresentation pooledItem;
				var objectName = data.id;

				if (!_poolObjectsCache.TryGetValue(objectName, out pooledItem))
				{
					if (!visible(data))
					{
						continue;
					}

					pooledItem = new PoolObjectRepresentation(_regionModel, objectName, sceneObject => createLabel(sceneObject, data), objectsPool, () => _poolObjectsCache.Remove(objectName));

					// The scene object's click is only forwarded to the label when the pool
					// produced a scene object and a label was created for it.
					if (pooledItem.sceneObject != null && pooledItem.label != null)
					{
						pooledItem.sceneObject.onClick += () => pooledItem.label.OnPointerClick(null);
					}

					_poolObjectsCache.Add(objectName, pooledItem);
				}

				pooledItem.update(data);
				pooledItem.save();
			}
		}

		/// <summary>
		/// Fixed and pooled items are searched silently first and updated on their own. Only when
		/// the name matches neither is it treated as a pool container name, and then the whole pool
		/// is refreshed from that container's data.
		/// </summary>
		void onObjectUpdated(string objectName)
		{
			SceneObjectRepresentation representation = representationByObjectName(objectName, true);
			if (representation != null)
			{
				representation.update(_regionModel.getObject(objectName));
			}
			else
			{      // try with pool objects
				if(_poolCache.ContainsKey(objectName)) {
					updatePoolContainer(_poolCache[objectName], _regionModel.getObject(objectName));
				}
			}
		}

		/// <summary>
		/// Needs a label, model data for the label's name and a cached representation; if any of
		/// these is missing, nothing happens. A label inside screen range triggers the interaction
		/// and a save. Otherwise the camera is animated to the object's position and nothing else
		/// happens.
		/// </summary>
		void sceneObjectTouched(Label label)
		{
			if (label == null)
			{
				_log.instance.LogError(LogTag, "tried to interact with some object '{0}' with no label!");
				return;
			}
			var objectName = label.name;
			MapObject objectData = _regionModel.getObject(objectName);

			if (objectData == null)
			{
				_log.instance.LogErrorFormat(LogTag, "no data exists for object with name '{0}' when tried to interact", objectName);
				return;
			}

			SceneObjectRepresentation representation = representationByObjectName(objectName);
			if (representation == null)
			{
				return;
			}

			if (label.isInScreenRange)
			{
				_regionObjectsInteractor.instance.sceneObjectInteract(objectData, representation.position);
				savePlayerAndPoolsState();
			}
			else
			{
				_sceneObjects.instance.playerCamera.animateChangePosition(representation.position);
			}
		}

		void updateNewsFeedButtonState()
		{
			var isActive = _newsFeedModel.instance.hasNews();
			_newsFeedBtn.gameObject.SetActive(isActive);
			
		}

		/// <summary>
		/// The button shows while the event is active or a reward is waiting. While the event is
		/// active it shows the time left, and it is locked or unlocked by availability. With only a
		/// reward waiting, the time left is shown as 0 and the lock state is left as it was.
		/// </summary>
		void updateTreasureHuntButtonState()
		{
			bool isActive = _treasureHuntModel.instance.isEventsActive();
			bool isClaimAvalible = _treasureHuntModel.instance.hasCurrentReward();
			_treasureHuntBtn.gameObject.SetActive(isActive || isClaimAvalible);

			if (isActive)
			{
				_treasureHuntBtn.setData(_treasureHuntModel.instance.getTimeLeft(), _treasureHuntModel.instance.duration);
				var lockable = _treasureHuntBtn.GetComponent<ILockableView>();
				bool isAvailable = _treasureHuntModel.instance.isEventsAvalible();
				if (isAvailable)
				{
					lockable.unlockMe();
					return;
				}
				lockable.lockMe(null, LockReason.Requirement);
			}
			else if (isClaimAvalible)
			{
				_treasureHuntBtn.setData(0, _treasureHuntModel.instance.duration);
			}
		}

		/// <summary>
		/// The button shows while the event is active or a claim is available. Lock state and timer
		/// data are only changed while the event is active, so during a claim-only period the
		/// button keeps its previous lock state and timer.
		/// </summary>
		void updateMercenaryButtonState()
		{
			_mercBtn.gameObject.SetActive(_mercenaryModel.instance.isEventActive() || _mercenaryModel.instance.isClaimAvalible());
			bool isAvailable = _mercenaryModel.instance.isEventsAvailable();
			var lockable = _mercBtn.GetComponent<ILockableView>();
			if (_mercenaryModel.instance.isEventActive() && isAvailable)
			{
				lockable.unlockMe();
				_mercBtn.setData(_mercenaryModel.instance.getTimeLeft(), _mercenaryModel.instance.duration);
			}
			if (_mercenaryModel.instance.isEventActive() && !isAvailable)
			{
				lockable.lockMe(null, LockReason.Requirement);
			}
		}

		/// <summary>
		/// Unlocking applies to an active event or an available claim, as long as the event is
		/// available. Locking applies only to an active event that is unavailable.
		/// </summary>
		void updateEventHeroTaskButtonState()
		{
			_taskEventBtn.gameObject.SetActive(_eventHeroTaskModel.instance.isEventActive() || _eventHeroTaskModel.instance.isClaimAvalible());
			var lockable = _taskEventBtn.GetComponent<ILockableView>();
			if ((_eventHeroTaskModel.instance.isEventActive() || _eventHeroTaskModel.instance.isClaimAvalible()) 
			    && _eventHeroTaskModel.instance.isEventAvailable())
			{
				lockable.unlockMe();
				_taskEventBtn.setData(_eventHeroTaskModel.instance.getTimeLeft(), _eventHeroTaskModel.instance.duration);
			}
			if (_eventHeroTaskModel.instance.isEventActive() && !_eventHeroTaskModel.instance.isEventAvailable())
			{
				lockable.lockMe(null, LockReason.Requirement);
			}
		}

		/// <summary>
		/// Hides the button at event end. The null checks skip this when the button or its
		/// GameObject is already gone.
		/// </summary>
		void endEventHeroTaskButtonState()
		{
			if (_taskEventBtn != null && _taskEventBtn.gameObject != null) {
				_taskEventBtn.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Skipped while there is no current screen or no player camera. Otherwise the camera
		/// position is saved locally as MissionExtra, then each cached pooled item saves its own
		/// data.
		/// </summary>
		void savePlayerAndPoolsState()
		{
			if (_guiManager.instance.currentScreen == null || _sceneObjects.instance.playerCamera == null)
			{
				return;
			}

			_regionModel.saveCurrentMissionParametersLocal(new MissionExtra { cameraPosition = _sceneObjects.instance.playerCamera.getPosition() });

			foreach (var pair in _poolObjectsCache)
			{
				pair.Value.save();
			}
		}

		/// <summary>
		/// Restores the camera from the saved MissionExtra. It does nothing when there is no camera
		/// or no saved state.
		/// </summary>
		void loadPlayerState()
		{
			if (_sceneObjects.instance.playerCamera != null)
			{
				MissionExtra state = _regionModel.getPlayerState();
				if (state != null)
				{
					_sceneObjects.instance.playerCamera.setPosition(state.cameraPosition);
				}
			}
		}

		/// <summary>
		/// Fixed objects are checked before pooled ones, so a name present in both caches resolves
		/// to the fixed object. With silent set, a miss returns null without logging.
		/// </summary>
		SceneObjectRepresentation representationByObjectName(string objectName, bool silent = false)
		{
			SceneObjectRepresentation result = null;

			if (_staticObjectsCache.ContainsKey(objectName))
			{
				result = _staticObjectsCache[objectName];
			}
			else if (_poolObjectsCache.ContainsKey(objectName))
			{
				result = _poolObjectsCache[objectName];
			}
			else if (!silent)
			{
				_log.instance.LogErrorFormat(LogTag, "couldn't find object by name '{0}'", objectName);
			}

			return result;
		}

		/// <summary>
		/// Pairs a scene object with its label and a removal callback supplied by the owning cache.
		/// </summary>
		class SceneObjectRepresentation
		{
			public SceneObject sceneObject;
			public Label label;
			protected Action _onRemove;

			public SceneObjectRepresentation(SceneObject sceneObject, Label label, Action _onRemove)
			{
				this.sceneObject = sceneObject;
				this.label = label;
				this._onRemove = _onRemove;
			}

			/// <summary>
			/// False when the scene object is missing or its GameObject is inactive. Removal and
			/// saving use this as their guard.
			/// </summary>
			public bool active
			{
				get
				{
					return sceneObject != null && sceneObject.gameObject.activeSelf;
				}
			}

			public Position4D position
			{
				get
				{
					return (Position4D)sceneObject.transform.position;
				}
			}

			/// <summary>
			/// The scene object is updated before the label. Both are skipped when there is no
			/// scene object, and the label alone is skipped when it is null.
			/// </summary>
			public virtual void update(MapObject data)
			{
				if (sceneObject == null)
				{
					return;
				}

				sceneObject.update(data);

				if (label != null)
				{
					label.update(data);
				}
			}

			/// <summary>
			/// Inactive representations are left alone. Otherwise the owner's callback runs first,
			/// taking the entry out of its cache, and then the label is passed to
			/// SceneUtils.disableDestroy.
			/// </summary>
			public virtual void remove()
			{
				if (!active)
				{
					return;
				}

				if (_onRemove != null)
				{
					_onRemove();
				}

				SceneUtils.disableDestroy(ref label);
			}
		}

		class PoolObjectRepresentation : SceneObjectRepresentation
		{
			readonly ObjectsPool _container;
			readonly IRegionModel _regionModel;

			/// <summary>
			/// Starts from an empty base, then asks the pool to add a scene object named after the
			/// data id, seeded with that object's saved pool data. A label is only built when the
			/// pool returns an object; if it returns none, the item stays inactive and its save and
			/// remove do nothing.
			/// </summary>
			public PoolObjectRepresentation(IRegionModel _regionModel, string objectName, Func<SceneObject, Label> getLabel, ObjectsPool _container, Action onRemove)
			: base(null, null, onRemove)
			{
				this._container = _container;
				this._regionModel = _regionModel;

				var saved = _regionModel.getPoolData(objectName);
				sceneObject = _container.addSceneObject(objectName, saved);

				if (sceneObject != null)
				{
					label = getLabel(sceneObject);
				}
			}

			/// <summary>
			/// After applying the data, removes the item once it leaves its pooled states. Chests
			/// are removed when Finished or Waited. Ships and PvP ships are removed in any state
			/// other than Locked or Active, and both ship types are checked against the
			/// MapObjectShip.State values.
			/// </summary>
			public override void update(MapObject data)
			{
				base.update(data);

				// remove open chest and chest waiting again
				var chest = data as MapObjectChest;
				if (chest != null && (chest.state == MapObjectChest.State.Finished || chest.state == MapObjectChest.State.Waited))
				{
					remove();
					return;
				}

				// remove if state is changed
				var ship = data as MapObjectShip;
				if (ship != null && (ship.state != MapObjectShip.State.Locked && ship.state != MapObjectShip.State.Active))
				{
					remove();
					return;
				}
				var pvpShip = data as MapObjectPvPShip;
				if (pvpShip != null && (pvpShip.state != MapObjectShip.State.Locked && pvpShip.state != MapObjectShip.State.Active))
				{
					remove();
					return;
				}
			}

			/// <summary>
			/// Writes the scene object's save data to the region model under its name. Inactive
			/// items are skipped, and a null result is logged without saving.
			/// </summary>
			public void save()
			{
				if (!active)
				{
					return;
				}

				var saveData = sceneObject.getSaveData();
				if (saveData == null)
				{
					TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "couldn't getSaveData() for '{0}'", sceneObject.name);
					return;
				}

				_regionModel.saveObjectData(sceneObject.name, saveData);
			}

			/// <summary>
			/// Takes the scene object out of its pool container before running the base removal.
			/// </summary>
			public override void remove()
			{
				if (!active)
				{
					return;
				}

				_container.removeFromPool(sceneObject.name);
				base.remove();
			}
		}
	}
}
