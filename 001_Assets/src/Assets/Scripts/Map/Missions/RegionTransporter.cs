/*
 * Sends the player to a chosen target: a boss, a PvP building, the main or an extra encounter, a
 * PvP ship, or the weekly view on the global map. Each map transport method resolves a region id,
 * the mission that region opens and an object id. It then calls onMissionOpenedOrLoaded, which
 * creates a RegionTransporterWaiter and starts that mission unless it is already the current
 * scene. Once the game is idle, the region presenter shows that mission and the region's start
 * quest node is not active, the waiter disposes itself and has the presenter interact with the
 * object. The bool methods return false, without moving, when they find no target.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Common;
using Data.GameObjects;
using Game.MapObjects;
using Game.MapObjects.Data;
using Game.MapObjects.Library;
using Game.Quest;
using GameGUI;
using GameGUI.Notification;
using GameGUI.ScreenManagement;
using UnityEngine;

namespace Game.Mission {

    // IoC
    public class RegionTransporterServiceInitializer : Core.IServiceInitializer {
        public void registerServices (Core.IIoC ioc) {
            // Binds IRegionTransporter to RegionTransporter; the container supplies its
            // constructor dependencies.
            ioc.register<IRegionTransporter, RegionTransporter>();
        }
    }

    // Implementation
    public class RegionTransporter : IRegionTransporter {
        private const string LogTag                 = "RegionTransporter";
        /// <summary>
        /// The region and episode id that transportToPvpShip uses to send the player to the
        /// tutorial ship while its mission is active and unfinished.
        /// </summary>
        private const string TutorialShipRegionName = "region_1";
        private const string TutorialShipName       = "tutorial_ship_region_1";

        private readonly ILog                     _log;
        private readonly IGUIManager              _guiManager;
        private readonly IPlayerState             _playerState;
        private readonly IScreenManager           _screenManager;
        private readonly IMissionHelper           _missionHelper;
        private readonly IGameController          _gameController;
        private readonly IGameModeWatcher         _gameModeWatcher;
        private readonly IMapObjectAggregator     _mapObjectAggregator;
        private readonly ISimpleLibrary<RegionTemplate>     _regionsLibrary;
        private readonly ISimpleLibrary<Data.GameObjects.GOMissionTemplate>     _missionLibrary;
        private readonly IGUINotificationAggregator _guiNotificationAggregator;

        public RegionTransporter(ILog _log,
                IGUIManager _guiManager,
                IPlayerState _playerState,
                IScreenManager _screenManager,
                IMissionHelper _missionHelper,
                IGameController _gameController,
                IGameModeWatcher _gameModeWatcher,
                IMapObjectAggregator _mapObjectAggregator,
                ISimpleLibrary<RegionTemplate> _regionsLibrary,
                ISimpleLibrary<Data.GameObjects.GOMissionTemplate> _missionLibrary,
                IGUINotificationAggregator _guiNotificationAggregator) {
            // The parameter names match the field names, so each assignment needs this to reach
            // the field.
            this._log = _log;
            this._guiManager = _guiManager;
            this._playerState = _playerState;
            this._screenManager = _screenManager;
            this._missionHelper = _missionHelper;
            this._gameController = _gameController;
            this._regionsLibrary = _regionsLibrary;
            this._missionLibrary = _missionLibrary;
            this._gameModeWatcher = _gameModeWatcher;
            this._mapObjectAggregator = _mapObjectAggregator;
            this._guiNotificationAggregator = _guiNotificationAggregator;
        }

        // IRegionTransporter
        public bool transportToBoss(string bossId, string region) {
            List<string> allMissionIds      = _missionLibrary.keys;
            // The boss mission id is "sc_" plus the region, so region_3 gives sc_region_3. It must
            // exist among the mission library keys; otherwise an error is logged and the player
            // does not move.
            string bossRegionSupposedId     = "sc_" + region;
            string bossMissionId            = Utils.find(allMissionIds, id => id == bossRegionSupposedId);
            if (string.IsNullOrEmpty(bossMissionId)) {
                _log.LogErrorFormat(LogTag, "Unknown region '{0}' in building '{1}'", region, bossId);
                return false;
            }

            onMissionOpenedOrLoaded(region, bossMissionId, bossId);

            return true;
        }

        public bool transportToPvpBuilding(string buildingType) {
            List<string> allMissionIds          = _missionLibrary.keys;
            // Takes the first region_<digits> run in the building type: pvp_region_12_fort yields
            // region_12 and then sc_region_12. With no match, regionId is empty and the lookup is
            // for sc_ alone.
            CaptureCollection matches           = Regex.Match(buildingType, @"region_\d+").Captures;
            string regionId                     = matches.Count == 0 ? string.Empty : matches[0].Value;
            string buildingRegionSupposedId     = "sc_" + regionId;
            string buildingMissionId            = Utils.find(allMissionIds, id => id == buildingRegionSupposedId);
            if (string.IsNullOrEmpty(buildingMissionId)) {
                _log.LogErrorFormat(LogTag, "Unknown region '{0}' in building '{1}'", buildingRegionSupposedId, buildingType);
                return false;
            }

            onMissionOpenedOrLoaded(regionId, buildingMissionId, buildingType);

            return true;
        }

        public bool transportToMainEncounter() {
            List<string> openedRegionsIds = getSortedOpenedRegions();
            if (openedRegionsIds == null || openedRegionsIds.Count == 0) {
                return false;
            }

            // Uses the last opened region in string order, which is not numeric order: region_10
            // sorts before region_2, so of those two, region_2 is picked.
            string lastRegionId = openedRegionsIds[openedRegionsIds.Count - 1];
            string missionId    = _regionsLibrary.itemById(lastRegionId).opensMission;

            MissionWrapper mission  = _missionHelper.getMission(missionId);
            // Goes to the first active episode of the region's mission whose template is marked as
            // the main encounter; returns false if there is none.
            foreach (string episodeMissionId in mission.mission.active_episodes) {
                Data.GameObjects.GOMissionTemplate missionTemplate  = _missionLibrary.itemById(episodeMissionId);
                if (missionTemplate.isMainEncounter) {
                    onMissionOpenedOrLoaded(lastRegionId, missionId, episodeMissionId);
                    return true;
                }
            }

            return false;
        }

        public bool transportToExtraEncounter() {
            List<string> openedRegionsIds = getSortedOpenedRegions();
            if (openedRegionsIds == null) {
                return false;
            }

            // Unlike transportToMainEncounter, this scans regions from the first in string order.
            // Within each region it checks extra encounters sorted by template id and goes to the
            // first whose map object is an encounter in the Active state.
            for (int i = 0; i < openedRegionsIds.Count; i++) {
                string regionId                     = openedRegionsIds[i];
                string missionId                    = _regionsLibrary.itemById(regionId).opensMission;
                List<MissionWrapper> extraEncounters    = _missionHelper.getActiveChildMissions(missionId).FindAll(wrapper => wrapper.missionTemplate.extra_encounter);

                extraEncounters.Sort((wrapper1, wrapper2) => wrapper1.missionTemplate.id.CompareTo(wrapper2.missionTemplate.id));
                for (int j = 0; j < extraEncounters.Count; j++) {
                    string encounterId  = extraEncounters[j].missionTemplate.id;
                    var encounter       = _mapObjectAggregator.getObject(encounterId, missionId) as MapObjectEncounter;

                    if (encounter != null && encounter.state == MapObjectEncounter.State.Active) {
                        onMissionOpenedOrLoaded(regionId, missionId, encounterId);
                        return true;
                    }
                }
            }

            return false;
        }

        public bool transportToPvpShip() {
            // With no tiers at all, the method returns false before reaching the tutorial check
            // below.
            string[] tiersIds = Utils.keys(_playerState.state.pvp_ships);
            if (tiersIds == null || tiersIds.Length == 0) {
                return false;
            }

            // Пройти по тирам
            List<string> sortedTiers = new List<string>(tiersIds);
            // Tiers are visited in string order of their keys.
            sortedTiers.Sort();

            string  currentRegionId = _gameModeWatcher.environmentRegion;

            MissionWrapper tutorialShipMission = _missionHelper.getActiveMissionWithEpisode(TutorialShipName);
            // An active, unfinished tutorial ship mission takes priority over every tier.
            if (tutorialShipMission != null && !tutorialShipMission.finished) {
                string missionId    = _regionsLibrary.itemById(TutorialShipRegionName).opensMission;
                onMissionOpenedOrLoaded(TutorialShipRegionName, missionId, TutorialShipName);

                return true;
            }

            for (int i = 0; i < sortedTiers.Count; i++) {
                PvPShipsGroup tier  = _playerState.state.pvp_ships[sortedTiers[i]];

                if (tier.active == null) {
                    continue;
                }

                // Within a tier, a ship in the current environment region is preferred, and the
                // fallback below accepts any region. In both passes the ship's region must be
                // opened and its user_id must not be among the tier's completed keys.
                PvPShip ship    = findShip(tier.active, shipData => {
                    string regionId = shipData.region_id;
                    return GOPlayerExtension.regionOpened(_playerState.state.regions, regionId) &&
                            regionId == currentRegionId &&
                            !tier.completed.ContainsKey(shipData.user_id.ToString());
                });

                if (ship == null) {
                    ship = findShip(tier.active, shipData => GOPlayerExtension.regionOpened(_playerState.state.regions, shipData.region_id) &&
                            !tier.completed.ContainsKey(shipData.user_id.ToString()));
                }

                // The first tier that yields a ship wins, and later tiers are not checked.
                if (ship != null) {
                    string missionId    = _regionsLibrary.itemById(ship.region_id).opensMission;
                    onMissionOpenedOrLoaded(ship.region_id, missionId, ship.shipId);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first ship that matches predicate, in the dictionary's enumeration order, or
        /// null if none does.
        /// </summary>
        private static PvPShip findShip(Dictionary<string, PvPShip> tierActive, System.Func<PvPShip, bool> predicate) {
            foreach (KeyValuePair<string, PvPShip> entry in tierActive) {
                PvPShip ship    = entry.Value;

                if (predicate(ship)) {
                    return ship;
                }
            }

            return null;
        }

        public void transportToWeekly() {
            // Clears pending weekly notifications, then shows the global map. Once the map is
            // ready, it creates a waiter that targets the weekly object there, with no region and
            // with GlobalMapScreen as the mission id the presenter must report.
            _guiNotificationAggregator.removeNotifications(NotificationType.Weekly);
            openNotCurrentAndRun<GlobalMapScreen>(() => {
                new RegionTransporterWaiter(_gameModeWatcher, null, "GlobalMapScreen", "weekly");
            });
        }

        // Private
        private List<string> getSortedOpenedRegions() {
            // Returns null when no region is opened. The list can still come out empty after
            // filtering, and both callers handle that case. The filter drops the opened and
            // region_0 keys, and the remaining ids are sorted as strings.
            string[] openedRegionIds    = Utils.keys(_playerState.state.regions.opened);
            if (openedRegionIds == null || openedRegionIds.Length == 0) {
                return null;
            }

            List<string> allRegionsSorted   = new List<string>(Array.FindAll(openedRegionIds, region => region != "opened" && region != "region_0"));
            allRegionsSorted.Sort();

            return allRegionsSorted;
        }

        private void openNotCurrentAndRun<T>(Action onReady = null) where T : class, IGUIScreen {
            Action<IGUIScreen> waitScreenReadyOrRun = screen => screen.ifOrOnReadyOnce(onReady);

            // Reuses the current screen when it is already a T, otherwise opens one; in both cases
            // onReady is passed to ifOrOnReadyOnce on that screen.
            var current  = _guiManager.currentScreen as T;
            if (current != null) {
                waitScreenReadyOrRun(current);
            }
            else {
                _guiManager.openScreen<T>(string.Empty, screen1 => waitScreenReadyOrRun(screen1));
            }
        }

        private void onMissionOpenedOrLoaded(string regionId, string regionMissionId, string regionObjectId) {
            // The waiter is created before startRegion, so it is already watching when the region
            // loads. When the current screen already shows this mission, the region is not
            // restarted, and the waiter acts on a later idle check.
            new RegionTransporterWaiter(_gameModeWatcher, regionId, regionMissionId, regionObjectId);
            if (_screenManager.currentScreen == null || _screenManager.currentScreen.logicScene != regionMissionId) {
                _gameController.startRegion(regionMissionId);
            }
        }

        // Nested
        private class RegionTransporterWaiter : GameModeWatcherInstance {
            private readonly string _regionId;
            private readonly string _regionMissionId;
            private readonly string _regionObjectId;

            /// <summary>
            /// Resolved on first use, since the waiter is created with new rather than by the
            /// container.
            /// </summary>
            private LazyInjection<IPlayerState>  _playerState  = new LazyInjection<IPlayerState>();
            private LazyInjection<IQuestsModel>  _questModel   = new LazyInjection<IQuestsModel>();

            public RegionTransporterWaiter(IGameModeWatcher _gameModeWatcher, string regionId, string regionMissionId, string regionObjectId) : base(_gameModeWatcher) {
                _regionId       = regionId;
                _regionMissionId = regionMissionId;
                _regionObjectId = regionObjectId;

                init();
            }

            public override int order {
                get { return 9; }
            }

            protected override bool needUpdates() {
                return true;
            }

            protected override bool momentCame() {
                // Unsubscribes first so that repeated checks never leave more than one
                // onQuestsChanged handler attached. The handler is added again below only while
                // the start node blocks the move.
                _questModel.instance.onQuestsChanged -= onQuestsChanged;

                bool worldMapCame = _gameModeWatcher.idleMoment() && SceneObjects.SceneObjectInstance<RegionPresenter>.instance != null && SceneObjects.SceneObjectInstance<RegionPresenter>.instance.regionMissionId == _regionMissionId;
                if (!worldMapCame) {
                    return false;
                }

                bool ready   = true;
                GOPlayerQuest  currentPlayerQuest;
                // The region's quest is quest_<region> with start node start_<region>, for example
                // quest_region_2 and start_region_2. The move waits only while that node exists
                // and is active; a missing quest or node counts as ready.
                _playerState.instance.state.quests.current.TryGetValue("quest_" + _regionId, out currentPlayerQuest);
                GOPlayerQuestNode currentPlayerQuestStartNode;
                if (currentPlayerQuest != null && currentPlayerQuest.nodes.TryGetValue("start_" + _regionId, out currentPlayerQuestStartNode)) {
                    ready    = currentPlayerQuestStartNode == null || currentPlayerQuestStartNode.status != QuestNodeStatus.active;
                }

                if (!ready) {
                    _questModel.instance.onQuestsChanged += onQuestsChanged;
                }

                return ready;
            }

            private void onQuestsChanged() {
                // Asks for another check whenever quests change, so a waiter blocked by the start
                // node can proceed once that node is no longer active.
                runWhenPossible();
            }

            protected override void onMomentCame() {
                // Disposes before interacting, so the waiter stops being checked and fires only
                // once per transport.
                Dispose();
                SceneObjects.SceneObjectInstance<RegionPresenter>.instance.interact(_regionObjectId);
            }
        }
    }
}
