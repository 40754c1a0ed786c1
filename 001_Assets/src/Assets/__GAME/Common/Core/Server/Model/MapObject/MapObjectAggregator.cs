/*
 * Builds view objects for map items such as regions, encounters, daily chest and ship pools, PvP
 * ships and buildings, the weekly quest and clan bosses. It reads them from player state and
 * template libraries, and raises a change event when tracked server state moves. getObject offers
 * an id to a chain of resolvers, and the first resolver that recognises the id builds the object.
 * The resolvers for regions, encounters and pools share the helpers that list a region mission's
 * submissions and derive states. getObject saves its region mission id in a field that the ship
 * pool reads, so pool results depend on the last getObject call. Server-state handlers, dispatcher
 * events, clan boss updates and scheduled preliminary-end timers all end in invokeOnObjectUpdated,
 * which passes the name through MergeObject.getFieldName before raising onObjectUpdated.
 */
using System;
using System.Collections.Generic;
using Game.Ship;
using Dict = System.Collections.Generic.Dictionary<string, object>;
using System.Linq;
using Common;
using Core;
using Data;
using Data.GameObjects;
using Game.MapObjects.Data;
using Game.Mission;
using Game.MapObjects.Library;
using Game.PvP;
using Game.Quest;
using Game.PvP.Building;
using Game.Clan.Event;
using Game.Requirements;
using GameGUI.Windows.Clan;


namespace Game.MapObjects
{
    /// <summary>
    /// Subscribes to state paths and events in the constructor and releases them in Dispose, so an
    /// instance must be disposed to stop its handlers and any pending preliminary-end tasks.
    /// </summary>
    public class MapObjectAggregator : ServerModel, IMapObjectAggregator
    {
        private const string LogTag = "MapObjectAggregator";

        private readonly ILog _log;
        private readonly IGameModel _gameModel;
        private readonly IScheduler _scheduler;
        private readonly IPlayerState _playerState;
        private readonly IQuestLibrary _questLibrary;
        private readonly IMissionHelper _missionHelper;
        private readonly IChestsController _chestController;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly ISimpleLibrary<PvPBuildingTemplate> _pvpBuildingsLibrary;
        private readonly ISimpleLibrary<GOMissionTemplate> _missionLibrary;
        private readonly ISimpleLibrary<RegionTemplate> _regionsLibrary;

        /// <summary>
        /// The clan events model is reached through a lazy wrapper; its instance is subscribed in
        /// the constructor and unsubscribed in Dispose.
        /// </summary>
        private LazyInjection<IClanEventsModel> _clanEventsModel = new LazyInjection<IClanEventsModel>();
        /// <summary>
        /// Overwritten by every getObject call, including with null, and read by getPvPShipPool to
        /// filter active ships by region.
        /// </summary>
        private string _regionMissionId;

        /// <summary>
        /// Set by getBoss to the last resolved event's ident; bossUpdated forwards only this one
        /// name, so only the most recently looked-up boss is refreshed on clan event updates.
        /// </summary>
        private string _regionalBossName;
        private string _regionalBossId;

        /// <summary>
        /// One scheduled refresh task per object id, created by hasPreliminarlyEnded and removed
        /// there once the end is reached; Dispose removes every stored task from the scheduler.
        /// </summary>
        private readonly Dictionary<string, ISchedulerTask> _preliminaryEndings = new Dictionary<string, ISchedulerTask>();

        /// <summary>
        /// Receives the field name produced by MergeObject.getFieldName, not the raw object or
        /// mission id.
        /// </summary>
        public event Action<string> onObjectUpdated;

        public MapObjectAggregator(ILog log, Server.IServer server, IScheduler scheduler, IPlayerState playerState,
            IQuestLibrary questLibrary, IMissionHelper missionHelper, ISimpleLibrary<PvPBuildingTemplate> pvpBuildingsLibrary,
            ISimpleLibrary<GOMissionTemplate> missionLibrary, ISimpleLibrary<RegionTemplate> regionsLibrary,
            IChestsController chestController, IGameModel gameModel, IEventDispatcher eventDispatcher)
            : base(log, server, false)
        {
            _log = log;
            _scheduler = scheduler;
            _playerState = playerState;
            _questLibrary = questLibrary;
            _missionHelper = missionHelper;
            _pvpBuildingsLibrary = pvpBuildingsLibrary;
            _missionLibrary = missionLibrary;
            _regionsLibrary = regionsLibrary;
            _chestController = chestController;
            _gameModel = gameModel;
            _eventDispatcher = eventDispatcher;

            // Each tracked path routes server changes under it to one handler; the same four path
            // and handler pairs are cancelled in Dispose, so a new path must be added in both
            // places.
            stateChangeTrack(PvPBuildingsPath, onBuildingStateChangedHandler);
            stateChangeTrack(RegionsPath, onRegionStateChangedHandler);
            stateChangeTrack(MissionsPath, onMissionsStateChangedHandler);
            stateChangeTrack(PvPShipsPath, onPvPShipsChangedHandler);

            // The dispatcher payload is expected to be the object id as a string; other payloads
            // are ignored by invokeOnObjectUpdatedEvent.
            _eventDispatcher.addEventListener("scene_object_update", invokeOnObjectUpdatedEvent);
            _clanEventsModel.instance.onClanEventsUpdate += bossUpdated;
            _gameModel.onPvPShipRemove += onPvPShipRemoved;
        }

        public override void Dispose()
        {
            stateChangeTrackCancel(PvPBuildingsPath, onBuildingStateChangedHandler);
            stateChangeTrackCancel(RegionsPath, onRegionStateChangedHandler);
            stateChangeTrackCancel(MissionsPath, onMissionsStateChangedHandler);
            stateChangeTrackCancel(PvPShipsPath, onPvPShipsChangedHandler);

            _clanEventsModel.instance.onClanEventsUpdate -= bossUpdated;
            _eventDispatcher.removeEventListener("scene_object_update", invokeOnObjectUpdatedEvent);
            _gameModel.onPvPShipRemove -= onPvPShipRemoved;

            // Removing the tasks here stops a preliminary-end timer from raising onObjectUpdated
            // after disposal.
            foreach (KeyValuePair<string, ISchedulerTask> preliminaryEnding in _preliminaryEndings)
            {
                _scheduler.remove(preliminaryEnding.Value);
            }

            base.Dispose();
        }

        public Game.MapObjects.Data.MapObject getObject(string objectName, string regionMissionId)
        {
            _log.LogFormat(LogLevels.Debug, LogTag, "getObject('{0}', '{1}');", objectName, regionMissionId);

            // Stored before the resolver chain runs because getPvPShipPool reads the field, both
            // directly and through its own nested getObject calls.
            _regionMissionId = regionMissionId;

            // Each resolver returns null when the id is not its kind, so order decides ties: a PvP
            // building or a pvp_ship id is answered before any region or encounter lookup. The
            // region-scoped lookup comes last, and it returns null when regionMissionId is null.
            Game.MapObjects.Data.MapObject result =
                getPvpBuilding(objectName) ??
                getPvPShip(objectName) ??
                getWeekly(objectName) ??
                getRegion(objectName) ??
                getBoss(objectName) ??
                getPvPShipPool(objectName, regionMissionId) ??
                getObjectOnRegion(regionMissionId, objectName);

            return result;
        }

        /// <summary>
        /// Server state paths watched in the constructor; changes under each one arrive at the
        /// matching handler.
        /// </summary>
        private const string PvPBuildingsPath = "pvp_buildings.by_id";
        private const string RegionsPath = "regions.opened";
        private const string MissionsPath = "missions";
        private const string PvPShipsPath = "pvp_ships";
        /// <summary>
        /// Mission ids containing this text, compared after lowercasing, are reported by their
        /// first active episode id rather than their own id.
        /// </summary>
        private const string FakeShipName = "tutorial_ship";

        /// <summary>
        /// Returns null when no region template has this id. An unopened region becomes Invisible
        /// or Locked, depending on whether the region that opens it is itself open. An opened
        /// region gets counters for main, side and hard-mode encounters, daily chests and PvP
        /// ships, and a state derived from those counters.
        /// </summary>
        private MapObjectRegion getRegion(string regionId)
        {
            RegionTemplate template = _regionsLibrary.itemById(regionId);
            if (template == null)
            {
                return null;
            }

            // The region's root mission id; every encounter, chest and pool lookup for this region
            // is scoped to it.
            string regionMissionId = template.opensMission;

            bool regionOpened = _playerState.state.regions.regionOpened(regionId);
            if (!regionOpened)
            {
                GlobalFlags flag;
                // The opening flag is looked up as the enum member named "open_" plus the region
                // id; if no such member exists, no quests are searched and the error below is
                // logged.
                bool flagGlobalExists = Utils.tryParseEnum("open_" + regionId, out flag);
                List<QuestTemplate> openingQuests = null;
                if (flagGlobalExists)
                {
                    string openingFlagName = flag.ToString();

                    // Find quest, which turn on global flag for unlock this region
                    openingQuests = _questLibrary.getQuests(quest =>
                    {
                        // This quest is excluded from the search so that it is not picked as the
                        // opener of any single region.
                        if (quest.id == "open_all_regions")
                            return false;

                        FlagChangeActionData data = QuestHelper.findAction<FlagChangeActionData>(quest, x => x.id == openingFlagName);
                        return data != null;
                    });
                }

                if (openingQuests == null || openingQuests.Count == 0)
                {
                    _log.LogErrorFormat(LogTag, "failed to find opening quest for '{0}'", regionId);
                }
                else
                {
                    // The first matching quest's region is taken as the opener; quests naming
                    // other regions only cause a logged error and do not change the result.
                    string openedByRegion = openingQuests[0].region;

                    if (openingQuests.Find(item => item.region != openedByRegion) != null)
                    {
                        _log.LogErrorFormat(LogTag, "different opening regions in quests for '{0}'", regionId);
                    }

                    // An empty opener region counts as open, so the region shows as Locked. Only a
                    // region whose opener is already open is shown Locked; one further away stays
                    // Invisible.
                    bool openingRegionIsClosed = !string.IsNullOrEmpty(openedByRegion) &&
                        !_playerState.state.regions.regionOpened(openedByRegion);
                    if (openingRegionIsClosed)
                    {
                        // Invisible regions carry no id or regionId, only the state.
                        return new MapObjectRegion
                        {
                            state = MapObjectRegion.State.Invisible,
                        };
                    }
                }

                return new MapObjectRegion
                {
                    state = MapObjectRegion.State.Locked,
                    id = regionMissionId,
                    regionId = regionId
                };
            }

            // The list holds the region mission first and then its child missions; the main and
            // side tallies below read encounter objects out of it.
            List<MissionWrapper> regionWithSubmissions = getRegionAndSubmissions(regionMissionId);

            MissionWrapper regionWrapper = _missionHelper.getMission(regionMissionId);

            List<string> mainEncounters = new List<string>();
            // Main encounters are the root mission's direct episodes whose own mission template is
            // flagged as main; each episode key is expected to have a mission template.
            foreach (string key in regionWrapper.missionTemplate.episodes.Keys)
            {
                GOMissionTemplate encounterTemplate = _missionLibrary.itemById(key);
                if (encounterTemplate.isMainEncounter)
                    mainEncounters.Add(encounterTemplate.id);
            }
            int mainQuestsCount = mainEncounters.Count;
            int mainQuestsCompleted = 0;
            foreach (string mainEncounter in mainEncounters)
            {
                // Precondition: every main encounter resolves to an encounter object, because the
                // cast throws for any other type.
                var obj = (MapObjectEncounter) getObjectOnRegion(regionMissionId, mainEncounter);
                if (obj.state.isFinished())
                    ++mainQuestsCompleted;
            }

            var extras = new List<string>();
            int sideEncountersCount = 0;
            int sideEncountersCompleted = 0;
            int hardModeCount = 0;
            int hardModeCompleted = 0;
            // Main encounters are skipped here. A mission flagged both hard mode and extra is
            // counted only as hard mode. Hard mode tracks active and finished counts separately,
            // while extra encounters add to the count only when active and are all listed in
            // extras.
            foreach (MissionWrapper wrapper in regionWithSubmissions)
            {
                if (wrapper.missionTemplate.isMainEncounter)
                    continue;

                var obj = (MapObjectEncounter) getObjectOnRegion(regionMissionId, wrapper.missionTemplate.id);

                if (wrapper.missionTemplate.hard_mode)
                {
                    if (obj.state == MapObjectEncounter.State.Active)
                        hardModeCount++;

                    if (obj.state.isFinished())
                        hardModeCompleted++;
                }
                else if (wrapper.missionTemplate.extra_encounter)
                {
                    if (obj.state == MapObjectEncounter.State.Active)
                        sideEncountersCount++;

                    extras.Add(wrapper.missionTemplate.id);
                }
            }

            // Count a fake first encounter for region 1
            if (regionId == "region_1")
            {
                // Both counters move together, so the comparison with completed is unchanged: for
                // example 3 of 5 becomes 4 of 6.
                mainQuestsCount++;
                mainQuestsCompleted++;
            }

            int chestsCount = 0;
            int chestsCompleted = 0;
            // The first mission in the region list whose id starts with "daily_chest" supplies the
            // chest pool.
            MissionWrapper dailyChest = regionWithSubmissions.Find(
                wrapper => wrapper.missionTemplate.id.StartsWith("daily_chest"));
            if (dailyChest != null)
            {
                // getPoolInstance builds a chest pool for every daily_chest id, so this cast
                // holds.
                var pool = (MapObjectPooled<MapObjectChest>)getPoolInstance(dailyChest);
                bool initialized = _chestController.updateChestsData(pool, regionMissionId, dailyChest);

                // The total is the number of chest episodes only when the controller reports the
                // pool initialized; otherwise it is 0, while finished and waited chests are still
                // counted as completed below.
                chestsCount = initialized ? dailyChest.missionTemplate.episodes.Count : 0;

                chestsCompleted = 0;
                foreach (MapObjectChest chest in pool.pooled)
                {
                    if (chest.state == MapObjectChest.State.Finished ||
                        chest.state == MapObjectChest.State.Waited)
                    {
                        chestsCompleted++;
                    }
                }
            }

            int shipsCount = 0;
            int shipsCompleted = 0;
            // An active ship in this region counts once unless its user id is also a key in the
            // group's completed set, because the completed loop counts it. For example, active
            // users 5 and 7 with completed user 7 give shipsCount 2 and shipsCompleted 1.
            foreach (var group in _playerState.state.pvp_ships)
            {
                foreach (var ship in group.Value.active)
                {
                    if (ship.Value.region_id != regionId ||
                        group.Value.completed.ContainsKey(ship.Value.user_id.ToString()))
                    {
                        continue;
                    }

                    ++shipsCount;
                }

                foreach (var ship in group.Value.completed)
                {
                    if (ship.Value.region_id != regionId)
                    {
                        continue;
                    }

                    ++shipsCount;
                    ++shipsCompleted;
                }
            }

            // Priority order: unfinished main quests give Default; otherwise any active hard mode
            // gives HardModeActive; otherwise any active side encounter gives ExtraActive;
            // otherwise Closed. For example, main 4 of 4, hard 0 and side 1 give ExtraActive.
            var state = mainQuestsCount > mainQuestsCompleted ? MapObjectRegion.State.Default
                : hardModeCount > 0 ? MapObjectRegion.State.HardModeActive
                : sideEncountersCount > 0 ? MapObjectRegion.State.ExtraActive
                : MapObjectRegion.State.Closed;

            return new MapObjectRegion
            {
                state = state,
                id = regionMissionId,
                regionId = regionId,
                extras = extras.ToArray(),
                buildingData1 = getPvpBuilding(template.pvp_building1),
                buildingData2 = getPvpBuilding(template.pvp_building2),
                mainQuestsCount = mainQuestsCount,
                mainQuestsCompleted = mainQuestsCompleted,
                sideEncountersCount = sideEncountersCount,
                sideEncountersCompleted = sideEncountersCompleted,
                hardModeCount = hardModeCount + hardModeCompleted,
                hardModeCompleted = hardModeCompleted,
                chestsCount = chestsCount,
                chestsCompleted = chestsCompleted,
                shipsCount = shipsCount,
                shipsCompleted = shipsCompleted,
            };
        }

        /// <summary>
        /// Answers only ids starting with "PvPShips". With no ship state, it adds one locked,
        /// disabled placeholder for each ship template. Otherwise it collects each active ship
        /// whose region id appears in the stored region mission id.
        /// </summary>
        private MapObjectPooled<MapObjectPvPShip> getPvPShipPool(string poolId, string regionId)
        {
            if (!poolId.StartsWith("PvPShips"))
                return null;

            MapObjectPooled<MapObjectPvPShip> mapObject = new MapObjectPooled<MapObjectPvPShip>();
            mapObject.id = poolId;
            // The parent is the region mission id passed in by getObject, despite the parameter
            // name.
            mapObject.parentId = regionId;
            mapObject.pooled = new List<MapObjectPvPShip>();

            if (_playerState.state.pvp_ships == null || _playerState.state.pvp_ships.Count == 0)
            {
                List<string> ships = _gameModel.pvpShipsLibrary.keys;
                for (int i = 0; i < ships.Count; i++)
                {
                    PvPShipsTemplate temp = _gameModel.pvpShipsLibrary.itemById(ships[i]);

                    MapObjectPvPShip pvpShip = new MapObjectPvPShip();
                    pvpShip.id = temp.ship_type;
                    pvpShip.state = MapObjectShip.State.Locked;
                    // The placeholder wrapper is built from nulls and forced Disabled, so it
                    // carries only the state.
                    pvpShip.shipData = new PvPShipWrapper(null, null);
                    pvpShip.shipData.state = PvPShipWrapper.State.Disabled;
                    mapObject.pooled.Add(pvpShip);
                }
            }
            else
            {
                foreach (var group in _playerState.state.pvp_ships)
                {
                    foreach (var ship in group.Value.active)
                    {
                        // This is a substring test against the region mission id saved by the last
                        // getObject call, not an equality check.
                        if (!_regionMissionId.Contains(ship.Value.region_id))
                        {
                            continue;
                        }

                        // getObject is re-entered with the same region mission id, so the stored
                        // field keeps its value. A ship id that does not resolve to a PvP ship
                        // comes back from the as cast as null and is added as null.
                        mapObject.pooled.Add(getObject(ship.Value.shipId, regionId) as MapObjectPvPShip);
                    }
                }
            }

            return mapObject;
        }

        /// <summary>
        /// Answers only ids starting with "pvp_ship" and returns null when no wrapper exists. An
        /// Active wrapper maps to Default and any other wrapper state to Finished; the parent is
        /// the template ident when a template is present.
        /// </summary>
        private MapObjectPvPShip getPvPShip(string shipId)
        {
            if (!shipId.StartsWith("pvp_ship"))
                return null;

            MapObjectPvPShip pvpShipObject = null;
            PvPShipWrapper pvpShipWrapper = PvPShipWrapper.getPvPShip(shipId);
            if (pvpShipWrapper != null)
            {
                pvpShipObject = new MapObjectPvPShip();
                pvpShipObject.id = shipId;
                pvpShipObject.state = pvpShipWrapper.state == PvPShipWrapper.State.Active
                    ? MapObjectShip.State.Default
                    : MapObjectShip.State.Finished;
                if (pvpShipWrapper.template != null)
                {
                    pvpShipObject.parentId = pvpShipWrapper.template.ident;
                }
                pvpShipObject.shipData = pvpShipWrapper;
            }

            return pvpShipObject;
        }

        private MapObjectWeekly getWeekly(string weeklyId)
        {
            if (!weeklyId.StartsWith("weekly"))
                return null;

            // The factions' order matters: a faction's index in this list also selects its short
            // day label below.
            List<GOHeroFactionWithRandom> factions = WeeklyQuestHelper.getOrderedWeeklyFactions();

            bool dayOver;
            var currentWeeklyFaction = WeeklyQuestHelper.getCurrentWeeklyFaction(factions, out dayOver);
            // With no current faction, the weekly object is Locked and carries no id.
            if (currentWeeklyFaction == null)
            {
                return new MapObjectWeekly
                {
                    state = MapObjectWeekly.State.Locked,
                };
            }

            GOHeroFactionWithRandom f = currentWeeklyFaction.Value;
            string currentFactionName = f.ToString();

            // Picks the weekly-day mission whose id contains the current faction's name.
            MissionWrapper wrapper = _missionHelper.getMission(id =>
            {
                return WeeklyQuestHelper.isWeeklyDay(id) && id.Contains(currentFactionName);
            });

            // A preliminary end takes priority over an ended day. The check also arms a refresh
            // timer keyed by weeklyId, so a query can schedule a later update as a side effect.
            var state = hasPreliminarlyEnded(wrapper, weeklyId) ? MapObjectWeekly.State.Over :
                dayOver ? MapObjectWeekly.State.Closed :
                MapObjectWeekly.State.Default;
            // The label comes from LocPath.DaysShort at the faction's position in the ordered
            // list, so the two lists must line up.
            string day = LocPath.DaysShort[factions.IndexOf(f)];

            return new MapObjectWeekly
            {
                id = weeklyId,
                state = state,
                currentDay = day
            };
        }

        /// <summary>
        /// Looks for a template whose inheritor is the requested id; if that building exists in
        /// state, its wrapper and id replace the requested ones. State: no building gives Unknown,
        /// owned gives Captured, otherwise Default.
        /// </summary>
        private MapObjectPvPBuilding getPvpBuilding(string pvpBuildingId)
        {
            if (string.IsNullOrEmpty(pvpBuildingId))
                return null;

            PvPBuildingWrapper _buildingWraper = PvPBuildingUtility.getPvPBuilding(_playerState, _pvpBuildingsLibrary, pvpBuildingId);

            string encourageBuilding;
            _pvpBuildingsLibrary.find((PvPBuildingTemplate template) =>
            {
                return template.inheritor == pvpBuildingId;
            }, out encourageBuilding);

            if (encourageBuilding != null)
            {
                PvPBuildingWrapper encouragedBuildingWrapper = PvPBuildingUtility.getPvPBuilding(_playerState, _pvpBuildingsLibrary, encourageBuilding);
                // A replacing template without a live building is dropped, and the requested
                // building is used instead.
                if (encouragedBuildingWrapper.building != null)
                {
                    _buildingWraper = encouragedBuildingWrapper;
                }
                else
                {
                    encourageBuilding = null;
                }
            }

            if (_buildingWraper == null) return null;

            bool canCapture = _buildingWraper.building != null;
            bool captured = canCapture && _buildingWraper.userIsOwner;
            bool hasReward = _buildingWraper.hasReward;

            MapObjectPvPBuilding.State state = canCapture == false
                ? MapObjectPvPBuilding.State.Unknown
                : captured ? MapObjectPvPBuilding.State.Captured
                : MapObjectPvPBuilding.State.Default;

            return new MapObjectPvPBuilding
            {
                id = encourageBuilding ?? pvpBuildingId,
                sceneObjectId = pvpBuildingId,
                state = state,
                hasReward = hasReward,
            };
        }

        /// <summary>
        /// Returns null for an empty id or an id with no clan event template. Event states map to
        /// boss states, and any state not listed becomes Closed.
        /// </summary>
        private MapObjectBoss getBoss(string bossId)
        {
            if (string.IsNullOrEmpty(bossId))
                return null;

            var ew = new ClanEventWrapper(bossId);
            if (ew.template == null)
                return null;

            var eventState = ew.state;

            MapObjectBoss.State state = eventState == ClanEventWrapper.ClanEventState.activated ? MapObjectBoss.State.Default
                : eventState == ClanEventWrapper.ClanEventState.finished ? MapObjectBoss.State.Finished
                : eventState == ClanEventWrapper.ClanEventState.available ? MapObjectBoss.State.Open
                : eventState == ClanEventWrapper.ClanEventState.cooldown ? MapObjectBoss.State.Cooldown
                : MapObjectBoss.State.Closed;

            // Stored so that later clan event updates can refresh this boss through bossUpdated.
            _regionalBossName = ew.ident;

            return new MapObjectBoss
            {
                state = state,
                eventId = bossId,
                loose = ew.eventData != null ? ew.eventData.value < ew.getStageGoal() : false,
                cooldownDuration = ew.getDuration(),
                remainCooldownDuration = ew.getRemainDuration(),
            };
        }

        /// <summary>
        /// Does nothing until getBoss has resolved at least one boss.
        /// </summary>
        private void bossUpdated()
        {
            if (string.IsNullOrEmpty(_regionalBossName))
                return;

            invokeOnObjectUpdated(_regionalBossName);
        }

        /// <summary>
        /// Scans the region mission and then its children in list order, and the first hit wins. A
        /// match on a mission id returns a pool or a mission encounter; getMissionInstance returns
        /// a new object on every path, so that match ends the search. Otherwise an episode of that
        /// mission with this id returns its episode object.
        /// </summary>
        private MapObject getObjectOnRegion(string regionMissionId, string objectId)
        {
            if (regionMissionId == null)
            {
                return null;
            }

            var regionWithSubmissions = getRegionAndSubmissions(regionMissionId);
            if (regionWithSubmissions == null || regionWithSubmissions.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < regionWithSubmissions.Count; i++)
            {
                var missionWrapper = regionWithSubmissions[i];

                if (missionWrapper.missionTemplate.id == objectId)
                {
                    MapObject mapObject = getPoolInstance(missionWrapper) ??
                        getMissionInstance(missionWrapper);
                    if (mapObject != null)
                    {
                        return mapObject;
                    }
                }

                var episode = missionWrapper.getEpisodeWrapper(objectId);
                if (episode != null)
                {
                    return getObjectInstance(episode, missionWrapper);
                }
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the episode template type; any type other than submission, chest or battle
        /// yields null.
        /// </summary>
        private MapObject getObjectInstance(LevelObjectWrapper levelObjectWrapper, MissionWrapper parentMission)
        {
            switch (levelObjectWrapper.levelObjectTemplate.type)
            {
                case "submission":
                    return getSubmissionInstance(levelObjectWrapper, parentMission);
                case "chest":
                    return getChestInstance(levelObjectWrapper, parentMission);
                case "battle":
                    return getBattleInstance(levelObjectWrapper, parentMission);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Has three state rules. Extra encounters add a reload time and cooldown from the quest
        /// helper and check that their required episode is active. Hard-mode missions show Closed
        /// while the hard-mode flag is off, and otherwise require their prerequisite mission to be
        /// finished. Ordinary missions are Invisible once finished unless marked not to hide.
        /// </summary>
        private MapObject getMissionInstance(MissionWrapper missionWrapper)
        {
            string id = missionWrapper.missionTemplate.id;
            int reloadTime = 0;
            int cooldownDuration = 0;
            int levelRequirement = 0;
            MapObjectEncounter.State state;
            if (missionWrapper.missionTemplate.extra_encounter)
            {
                reloadTime = QuestHelper.questMissionCooldownTime(missionWrapper, out cooldownDuration);
                state = missionWrapper.activeEpisodesCount > 0
                    ? MapObjectEncounter.State.Active
                    : missionWrapper.finished ? MapObjectEncounter.State.Finished
                    : requiredMissionActiveOrNone(missionWrapper) ? MapObjectEncounter.State.ActiveOrNone
                    : MapObjectEncounter.State.Closed;

            }
            else if (missionWrapper.missionTemplate.hard_mode)
            {
                levelRequirement = requiredMissionLevel(missionWrapper);
                state = !_gameModel.getGlobalFlag(GlobalFlags.hardmode_visible)
                    ? MapObjectEncounter.State.Closed
                    : missionWrapper.activeEpisodesCount > 0
                    ? MapObjectEncounter.State.Active
                    : missionWrapper.finished ? MapObjectEncounter.State.FinishedOnly
                    : requiredMissionFinishedOrNone(missionWrapper) ? MapObjectEncounter.State.ActiveOrNone
                    : MapObjectEncounter.State.Closed;
            }
            else
            {
                state = missionWrapper.finished
                    ? (missionWrapper.missionTemplate.dont_hide_on_finish
                        ? MapObjectEncounter.State.FinishedOnly
                        : MapObjectEncounter.State.Invisible)
                    : missionWrapper.activeEpisodesCount > 0
                    ? MapObjectEncounter.State.Active
                    : MapObjectEncounter.State.ActiveOrNone;
            }

            return new MapObjectEncounter
            {
                id = id,
                parentId = null,
                state = state,
                finishedEpisodes = missionWrapper.finishedEpisodesCount,
                episodesCount = missionWrapper.episodesCount,
                isExtraEncounter = missionWrapper.missionTemplate.extra_encounter,
                sideEncounterReloadTime = reloadTime,
                cooldownDuration = cooldownDuration,
                isHardMode = missionWrapper.missionTemplate.hard_mode,
                levelRequirement = levelRequirement,
            };
        }

        /// <summary>
        /// Counts and flags come from the submission's own mission, but Active comes from this
        /// episode's state in the parent. A finished submission stays visible as FinishedOnly when
        /// marked not to hide, or whenever the hard-mode flag is off.
        /// </summary>
        private MapObject getSubmissionInstance(LevelObjectWrapper levelObject, MissionWrapper parentMission)
        {
            string id = levelObject.id;
            MissionWrapper submissionWrapper = _missionHelper.getMission(id);
            if (submissionWrapper == null)
            {
                _log.LogErrorFormat(LogTag, "Can't find mission with id {0}", id);
                return null;
            }

            MapObjectEncounter.State state = submissionWrapper.finished ?
                (submissionWrapper.missionTemplate.dont_hide_on_finish || !_gameModel.getGlobalFlag(GlobalFlags.hardmode_visible)
                ? MapObjectEncounter.State.FinishedOnly
                : MapObjectEncounter.State.Invisible)
            : (levelObject.state == LevelObjectWrapper.State.Active
                ? MapObjectEncounter.State.Active
                : (previousEncounterActiveOrNone(levelObject, parentMission)
                    ? MapObjectEncounter.State.ActiveOrNone
                    : MapObjectEncounter.State.Closed));

            return new MapObjectEncounter
            {
                id = id,
                parentId = parentMission.missionTemplate.id,
                state = state,
                finishedEpisodes = submissionWrapper.finishedEpisodesCount,
                episodesCount = submissionWrapper.episodesCount,
                isExtraEncounter = submissionWrapper.missionTemplate.extra_encounter,
                isHardMode = submissionWrapper.missionTemplate.hard_mode,
                specialIconName = getSpecialEncounterIcon(submissionWrapper, parentMission),
            };
        }

        private MapObject getChestInstance(LevelObjectWrapper levelObject, MissionWrapper parentMission)
        {
            // The parent is the runtime mission id, while the other episode objects use the
            // template id.
            var chest = new MapObjectChest
            {
                id = levelObject.id,
                parentId = parentMission.mission.id,
            };
            statusFromWrapper(chest, levelObject);
            return chest;
        }

        private MapObject getBattleInstance(LevelObjectWrapper levelObject, MissionWrapper parentMission)
        {
            string id = levelObject.id;
            // Only ids containing "ship" produce an object; any other id logs an error, and the
            // null passes through statusFromWrapper unchanged.
            MapObject mapObject = null;
            if (id.Contains("ship"))
            {
                mapObject = new MapObjectShip
                {
                    id = id,
                    parentId = parentMission.missionTemplate.id,
                };
            }
            else
            {
                _log.LogErrorFormat(LogTag, "unknown battle type for id '{0}'", id);
            }

            statusFromWrapper(mapObject, levelObject);

            return mapObject;
        }

        //daily chests and ships pool
        private MapObject getPoolInstance(MissionWrapper missionWrapper)
        {
            string id = missionWrapper.missionTemplate.id;
            if (id.StartsWith("daily_chest"))
            {
                // For daily_ship ids, a preliminary end forces every pooled ship to
                // PreliminaryEnded regardless of its episode state; any other id returns null so
                // the caller falls back to getMissionInstance.
                return this.getPool<MapObjectChest>(missionWrapper, statusFromWrapper);
            }
            else if (id.StartsWith("daily_ship"))
            {
                return hasPreliminarlyEnded(missionWrapper, id)
                    ? this.getPool<MapObjectShip>(missionWrapper, (item, wrapper) => item.state = MapObjectShip.State.PreliminaryEnded)
                    : this.getPool<MapObjectShip>(missionWrapper, statusFromWrapper);
            }
            return null;
        }

        /// <summary>
        /// Creates one item per episode key of the mission template, in the dictionary's
        /// enumeration order, and hands each item with its episode wrapper to the callback. The
        /// pool's id is the mission template id, and no parent is set.
        /// </summary>
        private MapObjectPooled<T> getPool<T>(MissionWrapper levelObject, Action<T, LevelObjectWrapper> onWrapping)
            where T : MapObject, new()
        {
            List<T> result = new List<T>();

            foreach (var episode in levelObject.missionTemplate.episodes)
            {
                T item = new T
                {
                    id = episode.Key
                };

                onWrapping(item, levelObject.getEpisodeWrapper(item.id));
                result.Add(item);
            }

            MapObjectPooled<T> pool = new MapObjectPooled<T>
            {
                id = levelObject.missionTemplate.id,
                pooled = result,
            };

            return pool;
        }

        /// <summary>
        /// Tries ship, chest and boss casts in that order; the first that succeeds sets the state
        /// from the episode: Locked gives Closed, Active gives the type's live state, anything else
        /// gives Finished. Ships are Closed whenever the ships_enabled flag is off. The error is
        /// logged only when none of the casts reports success.
        /// </summary>
        private void statusFromWrapper(MapObject mapObject, LevelObjectWrapper wrapper)
        {
            if (mapObject == null)
            {
                return;
            }

            if (!Utils.tryCast<MapObjectShip>(mapObject, item =>
                    item.state = !_playerState.state.getGlobalFlag(GlobalFlags.ships_enabled) ? MapObjectShip.State.Closed :
                    wrapper.state == LevelObjectWrapper.State.Locked ? MapObjectShip.State.Closed :
                    wrapper.state == LevelObjectWrapper.State.Active ? MapObjectShip.State.Default : MapObjectShip.State.Finished) &&
                !Utils.tryCast<MapObjectChest>(mapObject, item =>
                    item.state = wrapper.state == LevelObjectWrapper.State.Locked ? MapObjectChest.State.Closed :
                    wrapper.state == LevelObjectWrapper.State.Active ? MapObjectChest.State.Active : MapObjectChest.State.Finished) &&
                !Utils.tryCast<MapObjectBoss>(mapObject, item =>
                    item.state = wrapper.state == LevelObjectWrapper.State.Locked ? MapObjectBoss.State.Closed :
                    wrapper.state == LevelObjectWrapper.State.Active ? MapObjectBoss.State.Default : MapObjectBoss.State.Finished) )
            {
                _log.LogErrorFormat(LogTag, "unknown type '{0}' in statusFromWrapper()", mapObject.GetType().Name);
                return;
            }
        }
        /// <summary>
        /// Returns null and logs when the region mission is missing; otherwise the region mission
        /// comes first, which getObjectOnRegion relies on for its first-match search.
        /// </summary>
        private List<MissionWrapper> getRegionAndSubmissions(string regionMissionId)
        {
            MissionWrapper regionMission = _missionHelper.getMission(regionMissionId);
            if (regionMission == null)
            {
                _log.LogErrorFormat(LogTag, "Can't find mission for region '{0}'", regionMissionId);
                return null;
            }

            var regionWithSubmissions = new List<MissionWrapper> {regionMission};

            var submissions = _missionHelper.getAllChildMissions(regionMissionId);
            regionWithSubmissions.AddRange(submissions);
            return regionWithSubmissions;
        }

        /// <summary>
        /// True when there is no initial quest or no episode-complete requirement. Otherwise the
        /// key is split on dots as "parent.child", and the parent mission must list child among its
        /// active episodes. Keys without a dot make the index access throw.
        /// </summary>
        private bool requiredMissionActiveOrNone(MissionWrapper mission)
        {
            QuestTemplate template = _questLibrary.getQuest(mission.missionTemplate.initial_quest);
            if (template == null)
            {
                return true;
            }

            string key = RequirementsHelper.episodeComplete(template.reqs);
            if (string.IsNullOrEmpty(key))
            {
                return true;
            }

            string[] val = key.Split(new[] {'.'});
            string parent = val[0];
            string child = val[1];
            MissionWrapper parentMission = _missionHelper.getMission(parent);
            return parentMission.activeEpisodesCount > 0 && parentMission.mission.active_episodes.Contains(child);
        }

        private string getSpecialEncounterIcon(MissionWrapper missionWrapper, MissionWrapper parentMission)
        {
            // The icon applies only to the last episode key of the parent template. It then needs
            // a region whose root mission is the parent and an existing completion quest, and
            // returns that quest's picture.
            List<string> keys = parentMission.missionTemplate.episodes.Keys.ToList();
            if (keys != null && keys.Contains(missionWrapper.missionTemplate.id) &&
                keys.IndexOf(missionWrapper.missionTemplate.id) == keys.Count - 1)
            {
                string regionId;
                _regionsLibrary.find(template => template.root_mission == parentMission.missionTemplate.id,
                    out regionId);

                if (string.IsNullOrEmpty(regionId))
                {
                    return null;
                }

                RegionTemplate regionTemplate = _regionsLibrary.itemById(regionId);
                if (string.IsNullOrEmpty(regionTemplate.complete_quest))
                {
                    return null;
                }

                QuestTemplate completeQuest = _questLibrary.getQuest(regionTemplate.complete_quest);
                if (completeQuest == null)
                {
                    return null;
                }

                return completeQuest.picture;
            }
            return null;
        }

        /// <summary>
        /// Unlike requiredMissionActiveOrNone, a missing quest or requirement gives false here.
        /// With key "a.b", the mission looked up is "b", and its finished flag is the result.
        /// </summary>
        private bool requiredMissionFinishedOrNone(MissionWrapper mission)
        {
            QuestTemplate template = _questLibrary.getQuest(mission.missionTemplate.initial_quest);
            if (template == null)
            {
                return false;
            }

            string key = RequirementsHelper.episodeComplete(template.reqs);
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            string[] val = key.Split(new[] { '.' });
            string child = val[1];
            MissionWrapper parentMission = _missionHelper.getMission(child);
            return parentMission.finished;
        }

        /// <summary>
        /// The level comes from the initial quest's requirements, and is 0 when the mission has no
        /// such quest.
        /// </summary>
        private int requiredMissionLevel(MissionWrapper mission)
        {
            QuestTemplate template = _questLibrary.getQuest(mission.missionTemplate.initial_quest);
            if (template == null)
            {
                return 0;
            }

            return RequirementsHelper.level(template.reqs);
        }

        /// <summary>
        /// Finds the first episode whose next keys include this object and reports whether that
        /// episode is Active. When no episode points to this object, it is treated as the start of
        /// its chain and the result is true.
        /// </summary>
        private bool previousEncounterActiveOrNone(LevelObjectWrapper levelObject, MissionWrapper parentMission)
        {
            string prevKey = null;
            foreach (var episode in parentMission.missionTemplate.episodes)
            {
                ICollection<string> nextKeys = episode.Value.getNextEpisodeKeys();
                if (nextKeys.Contains(levelObject.id))
                {
                    prevKey = episode.Key;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(prevKey))
            {
                LevelObjectWrapper previous = parentMission.getEpisodeWrapper(prevKey);
                return previous.state == LevelObjectWrapper.State.Active;
            }

            return true;
        }

        /// <summary>
        /// Linear scan in key order; returns the first region listing the building in either slot,
        /// or null.
        /// </summary>
        private string getRegionByBuildingId(string buildingId)
        {
            var keys = _regionsLibrary.keys;
            foreach (var key in keys)
            {
                var template = _regionsLibrary.itemById(key);
                if (template.pvp_building1 == buildingId || template.pvp_building2 == buildingId)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// Each message key is a building id, expected to have a template. An id with an inheritor
        /// is reported under that id, which matches the sceneObjectId the scene requested. The
        /// building's region is refreshed too, since region objects embed building data.
        /// </summary>
        private void onBuildingStateChangedHandler(string command, Dictionary<string, object> pvpBuildingMessage)
        {
            _log.Log(LogTag, "PvPBuilding state has changed");

            foreach (var item in pvpBuildingMessage)
            {
                string id = item.Key;
                var template = _pvpBuildingsLibrary.itemById(id);
                id = string.IsNullOrEmpty(template.inheritor) ? id : template.inheritor;

                invokeOnObjectUpdated(id);

                string regionId = getRegionByBuildingId(id);
                if (regionId != null)
                    invokeOnObjectUpdated(regionId);
            }
        }

        /// <summary>
        /// Each key under the opened regions path is passed on as a region object name.
        /// </summary>
        private void onRegionStateChangedHandler(string command, Dictionary<string, object> openedRegionMessage)
        {
            _log.Log(LogTag, "Changes in regions");

            foreach (var item in openedRegionMessage)
            {
                invokeOnObjectUpdated(item.Key);
            }
        }

        /// <summary>
        /// The message is two-level: each value must be a dictionary keyed by mission id, or the
        /// cast throws. Ids are collected without duplicates so each object is refreshed once per
        /// message.
        /// </summary>
        private void onMissionsStateChangedHandler(string command, Dictionary<string, object> missionsMessage)
        {
            var objectNames = new List<string>();

            foreach (var mission in missionsMessage)
            {
                var community = (Dict)mission.Value;
                foreach (var currentMission in community)
                {
                    string id = currentMission.Key;

                    if (id.ToLower().Contains(FakeShipName))
                    {
                        // Tutorial ship missions are reported by their first active episode so the
                        // ship object on the map, not the mission, is refreshed; without an active
                        // mission or episode, the mission id is kept.
                        MissionWrapper activeMission = _missionHelper.getActiveMission(id);
                        if (activeMission != null)
                        {
                            List<string> activeEpisodes = activeMission.mission.active_episodes;
                            if (activeEpisodes != null && activeEpisodes.Count > 0)
                                id = activeEpisodes[0];
                        }
                    }

                    if (!objectNames.Contains(id))
                        objectNames.Add(id);
                }
            }

            _log.Log(LogTag, "Changes in missions: " + objectNames.enumerableToString());
            foreach (var name in objectNames)
            {
                invokeOnObjectUpdated(name);
            }
        }

        private void onPvPShipRemoved(string shipId)
        {
            invokeOnObjectUpdated(shipId);
        }

        private void onPvPShipsChangedHandler(string command, Dictionary<string, object> shipsMessage)
        {
            foreach (var item in shipsMessage)
            {
                string shipTemplateId = item.Key;

                // A group is skipped only when both its completed and active entries are present
                // and empty.
                var val = item.Value as Dict;
                if (val != null &&
                    val.ContainsKey("completed") &&
                    (val["completed"] as Dict).Count == 0 &&
                    val.ContainsKey("active") &&
                    (val["active"] as Dict).Count == 0)
                {
                    continue;
                }

                // Each group key present in player state triggers a refresh under "PvPShips", the
                // prefix that getPvPShipPool answers.
                foreach (var ship in _playerState.state.pvp_ships)
                {
                    if (ship.Key == shipTemplateId)
                    {
                        _log.LogFormat(LogTag, "Group {0} founded", shipTemplateId);
                        invokeOnObjectUpdated("PvPShips");
                    }
                }
            }
        }

        /// <summary>
        /// Null, non-string and empty payloads are ignored.
        /// </summary>
        private void invokeOnObjectUpdatedEvent(object obj)
        {
            if (obj == null)
                return;

            var id = obj as string;
            if (!string.IsNullOrEmpty(id))
            {
                invokeOnObjectUpdated(id);
            }
        }

        private void invokeOnObjectUpdated(string objectName)
        {
            // The event carries the field name mapped from the object name, so subscribers match
            // on that rather than the raw id.
            string fieldName = MergeObject.getFieldName(objectName);

            if (onObjectUpdated != null)
                onObjectUpdated(fieldName);
        }

        /// <summary>
        /// Returns false when the mission has no preliminary end. Otherwise it treats the mission
        /// as ended once endTime minus 900 is under 30, which also covers negative values, and it
        /// cancels that id's pending task. Before that point it arms a single refresh task per id.
        /// </summary>
        private bool hasPreliminarlyEnded(MissionWrapper missionWrapper, string updateObjectId)
        {
            int endTime;
            if (!QuestHelper.hasPreliminaryEnd(missionWrapper, out endTime))
                return false;

            // For example, endTime 1000 gives 100, which schedules a refresh after 100000 ms;
            // endTime 920 gives 20, which counts as ended.
            int remainSeconds = endTime - 900;
            if (remainSeconds < 30)
            {
                if (_preliminaryEndings.ContainsKey(updateObjectId))
                {
                    _scheduler.remove(_preliminaryEndings[updateObjectId]);
                    _preliminaryEndings.Remove(updateObjectId);
                }

                _log.LogFormat(LogTag, "preliminary end for '{0}' happened", updateObjectId);
                return true;
            }

            if (!_preliminaryEndings.ContainsKey(updateObjectId))
            {
                // The task only raises an update; the re-query it triggers then takes the ended
                // branch, which removes the stored task. Until that happens, the entry stays and
                // blocks duplicate scheduling.
                _preliminaryEndings.Add(updateObjectId, _scheduler.schedule(remainSeconds * 1000, x =>
                {
                    invokeOnObjectUpdated(updateObjectId);
                }));

                _log.LogFormat(LogTag, "created preliminary end for '{0}' in '{1}'", updateObjectId, remainSeconds);
            }

            return false;
        }
    }
}
