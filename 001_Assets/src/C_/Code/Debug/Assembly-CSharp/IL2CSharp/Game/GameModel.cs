/*
 * Keeps the client's copy of the player's state in step with server messages and turns each change
 * into events, saved data and stat records. Methods tagged ServerMessageHandler or
 * UserStateHandler name the server message or user-state path they answer; most of them call
 * updateUsers. updateUsers takes the user part of a message, snapshots hero stamina, active
 * missions and PvP ships, merges the data into the typed player and the raw dictionary, then
 * compares before and after to raise recovery, mission, ship-removal and per-path data-changed
 * events. It also provides remote and local save/load, quest tracking and stat field registration.
 * The constructor wires listeners, restart resets state and rewires them, and Dispose removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common;
using Core;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Data.Server.Mission;
using Data.Server.Quest;
using Data.Settings;
using Game.Auxiliary;
using GameGUI.Notification;
using GameGUI.Windows.Clan;
using GameGUI.Windows.HeroTask;
using Platform;
using Platform.Storage;
using Server;
using Server.Auxiliary;
using UnityEngine;
using System.Linq;

namespace Game
{
    public class GameModel : ServerModel, IGameModel, IServerModel, IDisposable
    {
        private const string LogTag = "GameModel";

        private const string ServerMessageParseError = "Bad answer from server!";

        private ILog _log;

        private IJsonToDictionary _jsonToDictionary;

        private IClientWithUI _clientWithUI;

        /// <summary>
        /// Private dispatcher created by the constructor from the factory; notifyAboutUpdates fires
        /// one event on it for each flattened path of every merged user update. It is separate from
        /// the shared _eventDispatcher.
        /// </summary>
        private Core.IEventDispatcher _onDataChanged;

        private IWritableStorage _storage;

        private ISimpleDiskStorage _simpleStorage;

        private ISmartFactory<Game.Mission.IMissionModel> _missionModelFactory;

        private Stat.IStatDataAggregator _statDataAggregator;

        private Stat.IStat _stat;

        /// <summary>
        /// Shared dispatcher passed to the constructor; it carries authentication, game start,
        /// quest, rating, flag and recovery events to and from other parts of the game.
        /// </summary>
        private Core.IEventDispatcher _eventDispatcher;

        private LevelsSettings _levelsSettings;

        /// <summary>
        /// Key paths used by the hero lookups; the "+" and "-" forms select the added and removed
        /// parts of a server delta, and the plain form selects modified entries.
        /// </summary>
        private const string HeroesKeyPath = "heroes.by_id";

        private const string HeroesAddedKeyPath = "heroes.+by_id";

        private const string HeroesRemovedKeyPath = "heroes.-by_id";

        public const string CurrentMissionKey = "currentMission";

        private IGOHeroFactory _goHeroFactory;

        private IHeroesLibrary _heroesLibrary;

        private Quest.IQuestLibrary _questLibrary;

        private Notifications.IGameNotifications __gameNotifications;

        public Data.GameObjects.GOPlayer player
        {
            get
            {
                return _player;
            }
        }

        public Dictionary<string, object> playerRaw
        {
            get
            {
                return _playerRaw;
            }
        }

        /// <summary>
        /// Typed target of every merge. restart replaces it with a new object, so code that stored
        /// the old reference keeps reading the old player.
        /// </summary>
        private Data.GameObjects.GOPlayer _player = new Data.GameObjects.GOPlayer();

        /// <summary>
        /// Raw dictionary that receives the same user data as _player, merged by
        /// MergeObject.mergeDictionary in updateUser.
        /// </summary>
        private Dictionary<string, object> _playerRaw = new Dictionary<string, object>();

        /// <summary>
        /// Snapshot of id, stamina, stamina_timestamp and status for each hero, taken just before a
        /// merge. restart sets it to null, which makes updateGOPlayerHeroes skip the recovery
        /// comparison until the next snapshot creates a new list.
        /// </summary>
        private List<PlayerHero> _heroesWithStaminaBeforeUpdate = new List<PlayerHero>();

        public Core.IEventDispatcher onDataChanged
        {
            get
            {
                return _onDataChanged;
            }
        }

        /// <summary>
        /// Filled by loadGameData from "settings.json"; it stays null until then, or when the
        /// stored object is not a GameSettingsServer.
        /// </summary>
        public GameSettingsServer gameSettings { get; private set; }

        /// <summary>
        /// Built from the IoC container on first access and reused afterwards.
        /// </summary>
        public LevelsSettings levelsSettings
        {
            get
            {
                if (_levelsSettings == null)
                {
                    _levelsSettings = IoCUtility.instantiateWithDependencies<LevelsSettings>(TheGame.ioc);
                }

                return _levelsSettings;
            }
        }

        /// <summary>
        /// Wires the model to its collaborators. The order matters: initQuests adds a listener to
        /// _eventDispatcher, so that field must be set first. The constructor then subscribes to
        /// authentication, starts tracking the "rating" state path and registers the stat fields.
        /// </summary>
        public GameModel(ILog log, IJsonToDictionary jsonToDictionary, Core.IEventDispatcher dispatcher, Server.IServer server, IWritableStorage storage, IClientWithUI clientWithUI, ISimpleDiskStorage simpleStorage, ISmartFactory<Game.Mission.IMissionModel> missionModelFactory, ISmartFactory<Core.IEventDispatcher> eventDispatcherFactory, IServerTime serverTime, IGOHeroFactory goHeroFactory, IHeroesLibrary heroesLibrary, Quest.IQuestLibrary questLibrary, IUserIdentification userIdentification, ITimer timer, IScheduler scheduler, Chat.IChatModel chatModel, ILeagueModel leagueModel, ISimpleLibrary<GOMissionTemplate> missionLibrary, Stat.IStatDataAggregator statDataAggregator, Stat.IStat stat)
            : base(log, server, true)
        {
            _log = log;
            _jsonToDictionary = jsonToDictionary;
            _clientWithUI = clientWithUI;
            _storage = storage;
            _simpleStorage = simpleStorage;
            _missionModelFactory = missionModelFactory;
            _eventDispatcher = dispatcher;
            _heroesLibrary = heroesLibrary;
            _goHeroFactory = goHeroFactory;
            _questLibrary = questLibrary;
            initQuests();
            _statDataAggregator = statDataAggregator;
            _stat = stat;
            // The factory returns an untyped object, so it is cast with "as"; the next line sets
            // the log tag on the result straight away.
            _onDataChanged = eventDispatcherFactory.create() as Core.IEventDispatcher;
            _onDataChanged.logTag = "GameModel";
            // Each time authentication completes, onAuthenticationDone sends a new game start
            // request.
            _eventDispatcher.addEventListener("XConnection.AuthenticationDone", onAuthenticationDone);
            stateChangeTrack("rating", ratingChanges, null);
            initStat();
        }

        /// <summary>
        /// Resets per-session state for a new game without rebuilding the model. Each shutdown call
        /// runs before its matching init, so listeners are removed before they are added again. The
        /// authentication listener added in the constructor is left in place.
        /// </summary>
        public void restart()
        {
            _player = new Data.GameObjects.GOPlayer();
            _playerRaw = new Dictionary<string, object>();
            // Null rather than empty: the next saveHeroesStaminaBeforeUpdate creates a new list,
            // and until then the recovery comparison is skipped.
            _heroesWithStaminaBeforeUpdate = null;
            TheGame.ioc.getClass<GameGUI.Windows.HeroTask.IHeroTasksModel>().cleanOldTasks();
            TheGame.ioc.getClass<Game.HeroCollection.IHeroCollectionModel>().clearHeroCollection();
            ShipsBattleController.clear();
            // Calls shutdown on every mission model before clearing the map.
            cleanMissions();
            shutdownQuests();
            initQuests();
            shutdownStat();
            initStat();
            // Cancelling and then re-tracking "rating" registers ratingChanges once for the new
            // session.
            stateChangeTrackCancel("rating", ratingChanges, null);
            stateChangeTrack("rating", ratingChanges, null);
        }

        /// <summary>
        /// Removes the listeners and trackers added by the constructor and shuts down the server
        /// connection. The mission model map is cleared directly, without the shutdown calls that
        /// cleanMissions makes.
        /// </summary>
        public override void Dispose()
        {
            _activeMissionModels.Clear();
            _eventDispatcher.removeEventListener("XConnection.AuthenticationDone", onAuthenticationDone);
            shutdownQuests();
            shutdownStat();
            stateChangeTrackCancel("rating", ratingChanges, null);
            _server.shutdown();
        }

        /// <summary>
        /// Refreshes the heroes library and the sequences, then reads the server game settings from
        /// disk. The "as" cast leaves gameSettings null if the stored object has another type.
        /// </summary>
        public void loadGameData()
        {
            _heroesLibrary.update();
            TheGame.ioc.getClass<Game.Sequences.ISequenceImporter>().loadSequences("", "");
            gameSettings = (_simpleStorage.readObject<GameSettingsServer>("settings.json") as GameSettingsServer);
        }

        /// <summary>
        /// Sends the game start request with an optional state name. This callback handles only a
        /// failed answer, which it reports as "game_start_error" with the error type.
        /// </summary>
        public void startTheGame(string stateName = null)
        {
            _server.sendMessage(new SMGameStart(stateName), delegate(ServerAnswer answer)
            {
                if (answer.error)
                {
                    _eventDispatcher.executeEvent("game_start_error", answer.errorType);
                }
            });
        }

        /// <summary>
        /// Reports success through onDone only when the answer's command is "set_bundle_part"; any
        /// other command calls neither callback. Errors go to onError through the server.
        /// </summary>
        public void setBundlePart(string bundlePart, Action onDone, Action<string> onError)
        {
            _server.sendMessage(new SMSetBundlePart(bundlePart), delegate(string command, Dictionary<string, object> userMessage)
            {
                if (!(command != "set_bundle_part"))
                {
                    onDone();
                }
            }, onError);
        }

        /// <summary>
        /// Encodes the object as JSON, then UTF-8 bytes, then base64, before storing it as a
        /// string. For example, an empty object serialized as "{}" gives bytes 0x7B 0x7D, which
        /// become "e30=". remoteLoad&lt;T&gt; reverses these steps.
        /// </summary>
        public void remoteSave(string key, object data)
        {
            string value = _jsonToDictionary.serialize(data);
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            string data2 = Convert.ToBase64String(bytes);
            remoteSave(key, data2);
        }

        /// <summary>
        /// Writes the local copy first, so remoteLoad returns the new value at once whatever the
        /// server answers. The value is then sent to the server as type "string".
        /// </summary>
        public void remoteSave(string key, string data)
        {
            _player.storage[key] = data;
            _server.sendMessage(new SMStorageSet(key, data, "string"));
        }

        /// <summary>
        /// Returns null when the player, its storage or the key is missing.
        /// </summary>
        public string remoteLoad(string key)
        {
            if (player == null || player.storage == null || !player.storage.ContainsKey(key))
            {
                return null;
            }

            return player.storage[key];
        }

        /// <summary>
        /// Reverses remoteSave(object): base64 to UTF-8 to JSON to T. A missing or empty value
        /// gives null without logging. A parse that yields null is logged and returned as null.
        /// </summary>
        public T remoteLoad<T>(string key) where T : class, new()
        {
            string encoded = remoteLoad(key);
            if (string.IsNullOrEmpty(encoded))
            {
                return (T)null;
            }

            // Nothing here catches the FormatException that Convert.FromBase64String throws for
            // text that is not valid base64.
            byte[] bytes = Convert.FromBase64String(encoded);
            string json = Encoding.UTF8.GetString(bytes);
            if (string.IsNullOrEmpty(json))
            {
                return (T)null;
            }

            T val = _jsonToDictionary.parse(json).asObject<T>();
            if (val == null)
            {
                _log.LogError("GameModel", $"Can't parse object stored in '{key}'!");
            }

            return val;
        }

        /// <summary>
        /// Stores the object as JSON text under the "localsave" folder of the writable storage;
        /// localLoad reads the same path.
        /// </summary>
        public void localSave(object toSave, string fileName)
        {
            string contents = _jsonToDictionary.serialize(toSave);
            string filename = FileUtility.appendToPath("localsave", fileName);
            _storage.writeText(filename, contents);
        }

        public T localLoad<T>(string fileName) where T : class, new()
        {
            return loadObjectFromFile<T>(FileUtility.appendToPath("localsave", fileName));
        }

        /// <summary>
        /// Loads and parses a JSON file into T without throwing. Exceptions from reading and from
        /// parsing are swallowed. An empty or unreadable file is logged and returns null. Text that
        /// does not parse into T is logged with its contents and also returns null.
        /// </summary>
        public T loadObjectFromFile<T>(string fileName) where T : class, new()
        {
            string json = null;
            try
            {
                json = _storage.readText(fileName);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(json))
            {
                _log.LogErrorFormat("GameModel", "Can't load data from the file {0}", fileName);
                return (T)null;
            }

            T val = (T)null;
            try
            {
                val = _jsonToDictionary.parse(json).asObject<T>();
            }
            catch
            {
            }

            if (val == null)
            {
                _log.LogErrorFormat("GameModel", "Can't parse object from the file '{0}'! Contents: '{1}'", fileName, json);
            }

            return val;
        }

        /// <summary>
        /// Wraps a handler that expects a name and a user dictionary into a ServerAnswer callback.
        /// An error answer passes its errorType to onServerError. An empty event list, a first
        /// event that is not a dictionary, a missing "name" or a missing user part each log the
        /// parse error and pass that same text to onServerError. Otherwise target gets the event
        /// name and its user part. The wrapper does not merge anything into the player.
        /// </summary>
        public Action<ServerAnswer> preprocessUserAnswer(Action<string, Dictionary<string, object>> target, Action<string> onServerError)
        {
            return delegate(ServerAnswer answer)
            {
                if (answer.error)
                {
                    onServerError(answer.errorType);
                }
                else
                {
                    Dictionary<string, object> dictionary = answer.eventList.FirstOrDefault() as Dictionary<string, object>;
                    if (dictionary == null)
                    {
                        _log.LogError("GameModel", "Bad answer from server!");
                        onServerError("Bad answer from server!");
                    }
                    else
                    {
                        string value;
                        if (!dictionary.tryGetValue("name", out value))
                        {
                            _log.LogError("GameModel", "Bad answer from server!");
                            onServerError("Bad answer from server!");
                        }
                        else
                        {
                            Dictionary<string, object> userFromEvent = dictionary.getUserFromEvent();
                            if (userFromEvent == null)
                            {
                                _log.LogError("GameModel", "Bad answer from server!");
                                onServerError("Bad answer from server!");
                            }
                            else
                            {
                                target(value, userFromEvent);
                            }
                        }
                    }
                }
            };
        }

        private void onAuthenticationDone(object parameters)
        {
            _log.Log("GameModel", "Authentication done");
            startTheGame();
        }

        /// <summary>
        /// Fallback for server messages with no dedicated handler: it only merges their user data.
        /// </summary>
        [ServerMessageHandler("default")]
        public void defaultMessageHandler(Dictionary<string, object> message)
        {
            updateUsers(message);
        }

        /// <summary>
        /// Merges the user data before raising "game_start_received", so the listeners from
        /// initStat (gameStarted, sendNotifications) read the updated player. The getClass calls
        /// whose results are discarded are made only to resolve those services, and each game_start
        /// creates a new set of waiter objects.
        /// </summary>
        [ServerMessageHandler("game_start")]
        public void gameStartMessageHandler(Dictionary<string, object> message)
        {
            updateUsers(message);
            _eventDispatcher.executeEventImmediately("game_start_received");
            TheGame.ioc.getClass<IPlayerState>().setInit(true);
            TheGame.ioc.getClass<IRecompenseAccruer>();
            GUINotificationProcessorInitialization.Init();
            TheGame.ioc.getClass<IRebootHintModel>();
            IoCUtility.instantiateWithDependencies<RequestHeroCompleteWaiter>(TheGame.ioc);
            IoCUtility.instantiateWithDependencies<ClanWarCompleteWaiter>(TheGame.ioc);
            IoCUtility.instantiateWithDependencies<RatingChangedWaiter>(TheGame.ioc);
            IoCUtility.instantiateWithDependencies<ChatEnabledCompleteWaiter>(TheGame.ioc);
            TheGame.ioc.getClass<ILadderModel>().userGlobalLadder();
            TheGame.ioc.getClass<ILadderModel>().clanGlobalLadder();
            TheGame.ioc.getClass<IGameSettings>().savePushSettingsOnServer();
        }

        /// <summary>
        /// Merges the user part, then raises the subscriptions event without data.
        /// </summary>
        [ServerMessageHandler("subscriptions_update")]
        public void subscriptionsUpdate(Dictionary<string, object> message)
        {
            updateUsers(message);
            _eventDispatcher.executeEvent("subscriptions_update");
        }

        /// <summary>
        /// The message contents are not read; listeners only learn that some counter changed.
        /// </summary>
        [UserStateHandler("counters")]
        public void counterChangeHandler(Dictionary<string, object> message)
        {
            _eventDispatcher.executeEvent("counter_changed");
        }

        /// <summary>
        /// Raises the general event once with no argument, then once for each changed flag key. For
        /// example, a message with keys a and b raises three events: none, "a", "b".
        /// </summary>
        [UserStateHandler("flags")]
        public void flagsChangeHandler(Dictionary<string, object> message)
        {
            _eventDispatcher.executeEvent("global_flags_changed");
            foreach (KeyValuePair<string, object> item in message)
            {
                _eventDispatcher.executeEvent("global_flags_changed", item.Key);
            }
        }

        /// <summary>
        /// Called for changes under the "rating" path. For each key containing the substring
        /// "player", it raises "rating_changes" with an array of two ints: the model's current
        /// player rating and the value from the message. The (int) cast needs the value to be a
        /// boxed int.
        /// </summary>
        public void ratingChanges(string path, Dictionary<string, object> message)
        {
            foreach (KeyValuePair<string, object> item in message)
            {
                if (item.Key.Contains("player"))
                {
                    int player = this.player.rating.player;
                    int num = (int)item.Value;
                    _log.LogFormat("GameModel", "Rating change: {0} - {1}", player, num);
                    _eventDispatcher.executeEvent("rating_changes", new int[2]
                    {
                        player,
                        num
                    });
                }
            }
        }

        /// <summary>
        /// Flattens the merged delta under the root "user" and fires one data-changed event for
        /// each resulting path string.
        /// </summary>
        private void notifyAboutUpdates(Dictionary<string, object> dictionary, string root)
        {
            List<string> list = ObjectUtils.flattenDictionary(dictionary, root);
            foreach (string item in list)
            {
                _onDataChanged.executeEvent(item);
            }
        }

        private void updateUsers(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
        }

        /// <summary>
        /// userMessage is null when the event has no user part. In that case nothing is merged, and
        /// callers that use the out value receive null.
        /// </summary>
        private void updateUsers(Dictionary<string, object> message, out Dictionary<string, object> userMessage)
        {
            userMessage = message.getUserFromEvent();
            if (userMessage == null)
            {
                return;
            }

            updateUser(userMessage);
        }

        /// <summary>
        /// The order of steps matters: the snapshots of missions, hero stamina and PvP ships must
        /// be taken before the merge; heroes get their GOHero and the recovery comparison after it;
        /// mission and ship differences are raised next; data-changed events come last, so their
        /// listeners see a finished update.
        /// </summary>
        private void updateUser(Dictionary<string, object> user)
        {
            // A copy of the active missions is taken, so the comparison keeps the old keys even if
            // the merge edits that dictionary in place.
            Dictionary<string, GOMission> previousMissions = (activeMissions != null) ? new Dictionary<string, GOMission>(activeMissions) : null;
            saveHeroesStaminaBeforeUpdate();
            getPvPShipsBeforeUpdate();
            MergeObject.mergeObject(_player, user);
            MergeObject.mergeDictionary(_playerRaw, user);
            findUpdateHeroes(user);
            Dictionary<string, GOMission> currentMissions = activeMissions;
            // Started missions are current minus previous, and ended missions are previous minus
            // current. For example, previous {a, b} and current {b, c} give started [c] and ended
            // [a]. With no previous dictionary, every current mission counts as started.
            List<GOMission> startedMissions = substractFromDictionary(currentMissions, previousMissions);
            List<GOMission> endedMissions = substractFromDictionary(previousMissions, currentMissions);
            if (startedMissions != null)
            {
                onMissionsStartedHandler(startedMissions);
            }

            if (endedMissions != null)
            {
                onMissionsEndedHandler(endedMissions);
            }

            updatePvPShips();
            notifyAboutUpdates(user, "user");
        }

        /// <summary>
        /// Returns the values of first whose keys are missing from second, comparing keys only. It
        /// returns null when first is null, and all of first's values when second is null or empty.
        /// </summary>
        private List<T> substractFromDictionary<T>(Dictionary<string, T> first, Dictionary<string, T> second) where T : class
        {
            if (first == null)
            {
                return null;
            }

            List<T> list = new List<T>();
            if (second == null || second.Count == 0)
            {
                foreach (KeyValuePair<string, T> item in first)
                {
                    list.Add(item.Value);
                }
            }
            else
            {
                foreach (KeyValuePair<string, T> item2 in first)
                {
                    if (!second.ContainsKey(item2.Key))
                    {
                        list.Add(item2.Value);
                    }
                }
            }

            return list;
        }

        private string convertListToString(List<string> list)
        {
            return string.Join(",", list.ToArray());
        }

        public bool getGlobalFlag(Quest.GlobalFlags flag)
        {
            return player.getGlobalFlag(flag);
        }

        /// <summary>
        /// Raised by teamChangeHandler after the set_team data has been merged.
        /// </summary>
        public event Action onTeamUpdate;

        public void updatePlayerTeam(List<string> team)
        {
            _server.sendMessage(new SMSetTeam(team));
        }

        /// <summary>
        /// The hero list goes to the server as one comma-joined string, for example ["h1","h2"]
        /// becomes "h1,h2".
        /// </summary>
        public void heroesMerge(string receiver, List<string> heroes)
        {
            _server.sendImportantMessage(new SMHeroesMerge(receiver, convertListToString(heroes)));
        }

        public void heroConsume(string receiver, string itemName, int itemNumber)
        {
            _server.sendImportantMessage(new SMHeroConsumeItem(receiver, itemName, itemNumber));
        }

        [ServerMessageHandler("set_team")]
        public void teamChangeHandler(Dictionary<string, object> message)
        {
            updateUsers(message);
            if (this.onTeamUpdate != null)
            {
                this.onTeamUpdate();
            }
        }

        /// <summary>
        /// Collects the keys of modified, added and removed heroes from the delta.
        /// updateGOPlayerHeroes reads only the modified and added lists.
        /// </summary>
        private void findUpdateHeroes(Dictionary<string, object> userMessage)
        {
            List<string> heroesModifiedKeys = findHeroes(userMessage, "heroes.by_id");
            List<string> heroesAddedKeys = findHeroes(userMessage, "heroes.+by_id");
            List<string> heroesRemovedKeys = findHeroes(userMessage, "heroes.-by_id");
            updateGOPlayerHeroes(heroesModifiedKeys, heroesAddedKeys, heroesRemovedKeys);
        }

        /// <summary>
        /// Returns null when the path is absent; otherwise the keys as they appear in the delta,
        /// which callers strip with getFieldName.
        /// </summary>
        private List<string> findHeroes(Dictionary<string, object> userMessage, string path)
        {
            Dictionary<string, object> dictionary = userMessage.firstByPath<Dictionary<string, object>>(path);
            List<string> result = null;
            if (dictionary != null)
            {
                result = dictionary.Keys.ToList();
            }

            return result;
        }

        /// <summary>
        /// Attaches fresh GOHero objects to changed and added heroes, then compares how many heroes
        /// are in recovery before and after the merge. "heroes_recovery_changed" is raised with the
        /// new count only when the counts differ; for example, 2 before and 3 after raises it with
        /// 3. The returned flag is true when any hero was modified or added.
        /// </summary>
        private bool updateGOPlayerHeroes(List<string> heroesModifiedKeys, List<string> heroesAddedKeys, List<string> heroesRemovedKeys)
        {
            bool heroesChanged = heroesModifiedKeys != null && heroesModifiedKeys.Count > 0;
            heroesChanged = (heroesChanged || (heroesAddedKeys != null && heroesAddedKeys.Count > 0));
            appendGOHero(heroesModifiedKeys);
            appendGOHero(heroesAddedKeys);
            if (_heroesWithStaminaBeforeUpdate != null)
            {
                int recoveriedHeroesCount = getRecoveriedHeroesCount(this.player.heroes.by_id.Values.ToList());
                int recoveriedHeroesCountBefore = getRecoveriedHeroesCount(_heroesWithStaminaBeforeUpdate);
                _log.LogFormat(LogLevels.Debug, "GameModel", "Heroes on recovery before update: {0}, after update: {1}", recoveriedHeroesCountBefore, recoveriedHeroesCount);
                if (recoveriedHeroesCount != recoveriedHeroesCountBefore)
                {
                    _eventDispatcher.executeEvent("heroes_recovery_changed", recoveriedHeroesCount);
                }
            }

            return heroesChanged;
        }

        /// <summary>
        /// Runs after the merge, because it reads the merged PlayerHero for each key. It strips the
        /// merge prefix, asks the factory for a GOHero, copies gear_level into it and links it back
        /// to the hero. A key missing from by_id makes the dictionary indexer throw.
        /// </summary>
        private void appendGOHero(List<string> heroes)
        {
            if (heroes == null)
            {
                return;
            }

            for (int i = 0; i < heroes.Count; i++)
            {
                string fieldName = ObjectUtils.getFieldName(heroes[i]);
                PlayerHero playerHero = player.heroes.by_id[fieldName];
                GOHero goHero = _goHeroFactory.getHero(playerHero.id, playerHero);
                goHero.GearLevel = playerHero.gear_level;
                playerHero.goHero = goHero;
            }
        }

        private int getRecoveriedHeroesCount(List<PlayerHero> heroes)
        {
            return heroes.FindAll((PlayerHero hero) => hero.status == GOHeroStatus.recovery).Count;
        }

        /// <summary>
        /// Leaves the previous snapshot unchanged when the player has no heroes yet. Each entry is
        /// a new PlayerHero holding four copied fields, so the merge that follows cannot change the
        /// snapshot.
        /// </summary>
        private void saveHeroesStaminaBeforeUpdate()
        {
            if (player.heroes == null || player.heroes.by_id == null)
            {
                return;
            }

            if (_heroesWithStaminaBeforeUpdate != null)
            {
                _heroesWithStaminaBeforeUpdate.Clear();
            }
            else
            {
                _heroesWithStaminaBeforeUpdate = new List<PlayerHero>();
            }

            Dictionary<string, PlayerHero> by_id = this.player.heroes.by_id;
            foreach (KeyValuePair<string, PlayerHero> item in by_id)
            {
                _heroesWithStaminaBeforeUpdate.Add(new PlayerHero
                {
                    id = item.Value.id,
                    stamina = item.Value.stamina,
                    stamina_timestamp = item.Value.stamina_timestamp,
                    status = item.Value.status
                });
            }
        }

        /// <summary>
        /// Fires for every inventory change, added or removed, with the item id and the count from
        /// the message.
        /// </summary>
        public Common.DisposableEvent<string, int> onInventoryChanged
        {
            get
            {
                return _onInventoryChanged;
            }
        }

        /// <summary>
        /// Fires only for additions with a zero or positive count; negative counts go to removal
        /// instead.
        /// </summary>
        public Common.DisposableEvent<string, int> onInventoryAdded
        {
            get
            {
                return _onInventoryAdded;
            }
        }

        private Common.DisposableAction<string, int> _onInventoryChanged = new Common.DisposableAction<string, int>();

        private Common.DisposableAction<string, int> _onInventoryAdded = new Common.DisposableAction<string, int>();

        /// <summary>
        /// Each entry under the added path counts as an addition; invokeOnInventoryItemAdded sends
        /// negative counts to removal.
        /// </summary>
        [UserStateHandler("inventory.+by_id")]
        private void _onInventoryItemAdded(Dictionary<string, object> data)
        {
            foreach (KeyValuePair<string, object> item in data)
            {
                invokeOnInventoryItemAdded(item.Key, (int)item.Value);
            }
        }

        [UserStateHandler("inventory.-by_id")]
        private void _onInventoryItemRemoved(Dictionary<string, object> data)
        {
            foreach (KeyValuePair<string, object> item in data)
            {
                invokeOnInventoryItemRemoved(item.Key, (int)item.Value);
            }
        }

        /// <summary>
        /// For plain by_id entries the key's merge prefix decides: an Add command is reported as an
        /// addition and a Remove command as a removal. Entries with any other command raise
        /// nothing.
        /// </summary>
        [UserStateHandler("inventory.by_id")]
        private void _onInventoryItemUpdate(Dictionary<string, object> data)
        {
            foreach (KeyValuePair<string, object> item in data)
            {
                MergeObject.MergeCommand mergeCommand = MergeObject.getMergeCommand(item.Key);
                string fieldName = MergeObject.getFieldName(item.Key);
                if (mergeCommand == MergeObject.MergeCommand.Add)
                {
                    invokeOnInventoryItemAdded(fieldName, (int)item.Value);
                }
                else if (mergeCommand == MergeObject.MergeCommand.Remove)
                {
                    invokeOnInventoryItemRemoved(fieldName, (int)item.Value);
                }
            }
        }

        /// <summary>
        /// A negative count is passed on unchanged as a removal. For example, ("gem", -2) fires
        /// only onInventoryChanged("gem", -2). A count of zero still counts as an addition.
        /// </summary>
        private void invokeOnInventoryItemAdded(string itemId, int count)
        {
            if (count < 0)
            {
                invokeOnInventoryItemRemoved(itemId, count);
                return;
            }

            _log.LogFormat("GameModel", "Item added: {0} count:{1}", itemId, count);
            _onInventoryChanged.Invoke(itemId, count);
            _onInventoryAdded.Invoke(itemId, count);
        }

        /// <summary>
        /// Fires only the general change event, with the count's sign as received.
        /// </summary>
        private void invokeOnInventoryItemRemoved(string itemId, int count)
        {
            _log.LogFormat("GameModel", "Item removed: {0} count:{1}", itemId, count);
            _onInventoryChanged.Invoke(itemId, count);
        }

        public event Action<GOMission> onMissionStarted;
        public event Action<GOMission> onMissionEnded;
        public event Action<RecompenseHelper> onEncounterCompleted;
        public event Action<RecompenseHelper> onMissionActionRecompense;

        public Dictionary<string, GOMission> activeMissions
        {
            get { return _player.missions.active; }
        }

        /// <summary>
        /// Mission models keyed by mission id. They are added when a merge shows a new active
        /// mission and removed when the mission leaves the active list.
        /// </summary>
        private Dictionary<string, Mission.IMissionModel> _activeMissionModels = new Dictionary<string, Mission.IMissionModel>();

        private void cleanMissions()
        {
            foreach (KeyValuePair<string, Mission.IMissionModel> activeMissionModel in _activeMissionModels)
            {
                activeMissionModel.Value.shutdown();
            }

            _activeMissionModels.Clear();
        }

        /// <summary>
        /// Sends the start request with the UI blocked. The mission model is not created here; it
        /// is created when later merged user data shows the mission as active.
        /// </summary>
        public void startMission(string missionId, string episodeId, Action onDone = null, Action<string> onError = null)
        {
            _clientWithUI.sendWithUIBlock(new SMMissionStart(missionId, episodeId), delegate
            {
                if (onDone != null)
                {
                    onDone();
                }
            }, onError, true);
        }

        public Mission.IMissionModel getMissionModel(string missionId)
        {
            if (!_activeMissionModels.ContainsKey(missionId))
            {
                return null;
            }

            return _activeMissionModels[missionId];
        }

        /// <summary>
        /// Returns every active model whose isSubmission accepts the base id; the list is empty
        /// when none do.
        /// </summary>
        public List<Mission.IMissionModel> getSubmissionModels(string baseMissionId)
        {
            List<Mission.IMissionModel> list = new List<Mission.IMissionModel>();
            foreach (KeyValuePair<string, Mission.IMissionModel> activeMissionModel in _activeMissionModels)
            {
                if (activeMissionModel.Value.isSubmission(baseMissionId))
                {
                    list.Add(activeMissionModel.Value);
                }
            }

            return list;
        }

        /// <summary>
        /// Merges the user part, then builds the reward helper from that same user part for the
        /// encounter listeners.
        /// </summary>
        [ServerMessageHandler("level_rewards")]
        public void encounterCompletionMessageHandler(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
            if (this.onEncounterCompleted != null)
            {
                this.onEncounterCompleted(userMessage.rewardFromUser());
            }
        }

        /// <summary>
        /// Raises the recompense event only when a helper is built and its info is not empty.
        /// </summary>
        [ServerMessageHandler("mission_action")]
        public void missionActionHandler(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
            if (this.onMissionActionRecompense != null)
            {
                RecompenseHelper recompenseHelper = userMessage.rewardFromUser();
                if (recompenseHelper != null && !recompenseHelper.getInfo().isEmpty)
                {
                    this.onMissionActionRecompense(recompenseHelper);
                }
            }
        }

        private void onMissionsStartedHandler(List<GOMission> missions)
        {
            for (int i = 0; i < missions.Count; i++)
            {
                onMissionStartedHandler(missions[i]);
            }
        }

        private void onMissionsEndedHandler(List<GOMission> missions)
        {
            for (int i = 0; i < missions.Count; i++)
            {
                onMissionEndedHandler(missions[i]);
            }
        }

        /// <summary>
        /// Creates and initialises a model before checking for duplicates. If the id is already
        /// present, the new model is dropped and the existing one kept; onMissionStarted is raised
        /// in both cases.
        /// </summary>
        private void onMissionStartedHandler(GOMission mission)
        {
            Mission.IMissionModel missionModel = _missionModelFactory.create() as Mission.IMissionModel;
            missionModel.initModel(mission);
            if (!_activeMissionModels.ContainsKey(mission.id))
            {
                _activeMissionModels.Add(mission.id, missionModel);
            }

            if (this.onMissionStarted != null)
            {
                this.onMissionStarted(mission);
            }
        }

        /// <summary>
        /// Removes the model without calling shutdown on it. A missing id is ignored.
        /// </summary>
        private void onMissionEndedHandler(GOMission mission)
        {
            _activeMissionModels.Remove(mission.id);
            if (this.onMissionEnded != null)
            {
                this.onMissionEnded(mission);
            }
        }

        public event Action<string> onPvPShipRemove;

        [InjectionProperty]
        public ISimpleLibrary<Game.Ship.PvPShipsTemplate> pvpShipsLibrary { get; set; }

        /// <summary>
        /// Ship ids that were active before the current merge; updatePvPShips compares against
        /// them.
        /// </summary>
        private List<string> _pvpShipsBeforeUpdate = new List<string>();

        /// <summary>
        /// Records the shipId of every active ship in every PvP group, just before the merge.
        /// </summary>
        private void getPvPShipsBeforeUpdate()
        {
            _pvpShipsBeforeUpdate.Clear();
            {
                foreach (KeyValuePair<string, PvPShipsGroup> item in _player.pvp_ships)
                {
                    foreach (KeyValuePair<string, PvPShip> item2 in item.Value.active)
                    {
                        _pvpShipsBeforeUpdate.Add(item2.Value.shipId);
                    }
                }
            }
        }

        /// <summary>
        /// Raises onPvPShipRemove for each ship id active before the merge but not after it. For
        /// example, before [s1, s2] and after [s2] raises s1. Newly added ships raise nothing.
        /// </summary>
        private void updatePvPShips()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, PvPShipsGroup> item in _player.pvp_ships)
            {
                foreach (KeyValuePair<string, PvPShip> item2 in item.Value.active)
                {
                    list.Add(item2.Value.shipId);
                }
            }

            for (int i = 0; i < _pvpShipsBeforeUpdate.Count; i++)
            {
                if (!list.Contains(_pvpShipsBeforeUpdate[i]) && this.onPvPShipRemove != null)
                {
                    this.onPvPShipRemove(_pvpShipsBeforeUpdate[i]);
                }
            }
        }

        /// <summary>
        /// Arguments are the quest key, the node key and the node's needs_client_actions value.
        /// </summary>
        public event Action<string, string, string> onExecuteQuest;

        /// <summary>
        /// firstQuestCheck is registered for a single run, and onServerData runs after every state
        /// change that the base model applies.
        /// </summary>
        private void initQuests()
        {
            _eventDispatcher.addEventListener("execute_all_quests", firstQuestCheck);
            base.onAfterStateChanged += onServerData;
        }

        private void shutdownQuests()
        {
            _eventDispatcher.removeEventListener("execute_all_quests", firstQuestCheck);
            base.onAfterStateChanged -= onServerData;
        }

        /// <summary>
        /// Merges the user part, rebuilds GOPlayerQuest objects from its "quests.current" entries
        /// keyed by stripped names, and checks them with stat sending turned on.
        /// </summary>
        [ServerMessageHandler("quest_activate")]
        public void questActivate(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
            object obj = userMessage.firstByPath("quests.current", true);
            Dictionary<string, object> quests = obj as Dictionary<string, object>;
            Dictionary<string, GOPlayerQuest> currentQuests = new Dictionary<string, GOPlayerQuest>();
            foreach (KeyValuePair<string, object> item in quests)
            {
                GOPlayerQuest quest = new GOPlayerQuest();
                MergeObject.mergeObject(quest, item.Value as Dictionary<string, object>);
                currentQuests.Add(MergeObject.getFieldName(item.Key), quest);
            }

            checkExecuteQuests(currentQuests, true);
        }

        /// <summary>
        /// The completed part can be a single quest id string, which becomes a one-entry dictionary
        /// {id: 1}, or a dictionary of ids. Each id raises "quest_complete" and sends a "completed"
        /// stat.
        /// </summary>
        [ServerMessageHandler("quest_complete")]
        public void questComplete(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
            object obj = userMessage.firstByPath("+quests.completed", true);
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (obj is string)
            {
                int value = 1;
                dictionary.Add(obj as string, value);
            }

            if (obj is Dictionary<string, object>)
            {
                dictionary = (obj as Dictionary<string, object>);
            }

            foreach (KeyValuePair<string, object> item in dictionary)
            {
                _eventDispatcher.executeEventImmediately("quest_complete", MergeObject.getFieldName(item.Key));
                sendQuestChanges(MergeObject.getFieldName(item.Key), "completed");
            }
        }

        /// <summary>
        /// Reads the removed part of the current quests. Cancelled quests raise the same
        /// "quest_complete" event and "completed" stat status as completed ones.
        /// </summary>
        [ServerMessageHandler("quest_cancel")]
        public void questCancel(Dictionary<string, object> message)
        {
            Dictionary<string, object> userMessage;
            updateUsers(message, out userMessage);
            object obj = userMessage.firstByPath("quests.-current", false);
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (obj is string)
            {
                int value = 1;
                dictionary.Add(obj as string, value);
            }

            if (obj is Dictionary<string, object>)
            {
                dictionary = (obj as Dictionary<string, object>);
            }

            foreach (KeyValuePair<string, object> item in dictionary)
            {
                _eventDispatcher.executeEventImmediately("quest_complete", MergeObject.getFieldName(item.Key));
                sendQuestChanges(MergeObject.getFieldName(item.Key), "completed");
            }
        }

        /// <summary>
        /// With blockInput, the request goes out with the UI blocked and any error is logged.
        /// Without it, the request is sent with no callbacks.
        /// </summary>
        public void questNodeComplete(string questId, string nodeId, bool blockInput)
        {
            if (blockInput)
            {
                _clientWithUI.sendWithUIBlock(new SMQuestNodeComplete(questId, nodeId), delegate
                {
                }, delegate(string error)
                {
                    _log.LogError("GameModel", error);
                }, false);
            }
            else
            {
                _server.sendMessage(new SMQuestNodeComplete(questId, nodeId));
            }
        }

        /// <summary>
        /// Skips game_start events; for every other state change it syncs quests from the event's
        /// user part.
        /// </summary>
        private void onServerData(Dictionary<string, object> serverEvent)
        {
            if (serverEvent["name"] as string == "game_start")
            {
                return;
            }

            Dictionary<string, object> userFromEvent = serverEvent.getUserFromEvent();
            questSync(userFromEvent);
        }

        /// <summary>
        /// Unsubscribes itself first, so only the first "execute_all_quests" event checks all
        /// current quests, without sending stats. initQuests re-adds it after a restart.
        /// </summary>
        private void firstQuestCheck(object questData)
        {
            _eventDispatcher.removeEventListener("execute_all_quests", firstQuestCheck);
            checkExecuteQuests(player.quests.current);
        }

        /// <summary>
        /// Does nothing when the event has no "quests.current" part. Entries that are not
        /// dictionaries are skipped.
        /// </summary>
        private void questSync(Dictionary<string, object> userMessage)
        {
            Dictionary<string, object> d = userMessage.firstByPath("quests.current", true) as Dictionary<string, object>;
            if (d == null)
            {
                return;
            }

            Dictionary<string, GOPlayerQuest> currentQuests = new Dictionary<string, GOPlayerQuest>();
            foreach (KeyValuePair<string, object> item in d)
            {
                Dictionary<string, object> questData = item.Value as Dictionary<string, object>;
                if (questData != null)
                {
                    GOPlayerQuest quest = new GOPlayerQuest();
                    MergeObject.mergeObject(quest, questData);
                    currentQuests.Add(MergeObject.getFieldName(item.Key), quest);
                }
            }

            checkExecuteQuests(currentQuests, true);
        }

        /// <summary>
        /// Each node that is active or finished and has non-empty needs_client_actions raises
        /// onExecuteQuest. An active quest then raises "quest_available" and, if sendStat is set, a
        /// "started" stat; a finished quest raises "quest_finished". Event arguments use the raw
        /// key, while the stat uses the stripped name.
        /// </summary>
        private void checkExecuteQuests(Dictionary<string, GOPlayerQuest> quests, bool sendStat = false)
        {
            foreach (KeyValuePair<string, GOPlayerQuest> quest in quests)
            {
                if (quest.Value.nodes != null)
                {
                    foreach (KeyValuePair<string, GOPlayerQuestNode> item in quest.Value.nodes)
                    {
                        if ((item.Value.status == QuestNodeStatus.active || item.Value.status == QuestNodeStatus.finished) && this.onExecuteQuest != null && !string.IsNullOrEmpty(item.Value.needs_client_actions))
                        {
                            this.onExecuteQuest(quest.Key, item.Key, item.Value.needs_client_actions);
                        }
                    }
                }

                if (quest.Value.status == QuestStatus.active)
                {
                    _eventDispatcher.executeEventImmediately("quest_available", quest.Key);
                    if (sendStat)
                    {
                        sendQuestChanges(MergeObject.getFieldName(quest.Key), "started");
                    }
                }
                else if (quest.Value.status == QuestStatus.finished)
                {
                    _eventDispatcher.executeEventImmediately("quest_finished", quest.Key);
                }
            }
        }

        /// <summary>
        /// Asks the server to make the quest available only when its id is neither completed nor
        /// current for the player.
        /// </summary>
        private void questAvailable(Game.Requirements.IRequirementsObject requirementsObj)
        {
            Quest.QuestTemplate questTemplate = requirementsObj as Quest.QuestTemplate;
            if (!player.quests.completed.ContainsKey(questTemplate.id) && !player.quests.current.ContainsKey(questTemplate.id))
            {
                _server.sendImportantMessage(new SMQuestAvailable(questTemplate.id));
            }
        }

        /// <summary>
        /// Sends a global quest-change stat with the quest's type from the library, its id and the
        /// given status.
        /// </summary>
        private void sendQuestChanges(string questId, string questStatus)
        {
            Stat.StatEvent statEvent = new Stat.StatEvent(Stat.StatEventType.global_quest_changes, new List<Stat.EventField>());
            statEvent.customFields.Add(new Stat.EventField("quest_type", Stat.EventFieldType.td16, _questLibrary.getQuest(questId).getQuestType()));
            statEvent.customFields.Add(new Stat.EventField("quest_id", Stat.EventFieldType.pd32, questId));
            statEvent.customFields.Add(new Stat.EventField("quest_status", Stat.EventFieldType.td16, questStatus));
            _stat.sendEvent(statEvent, Stat.StatFieldsName.FieldGroups.Global);
        }

        /// <summary>
        /// Resolved from the IoC container on first use and cached in the backing field.
        /// </summary>
        private Notifications.IGameNotifications _gameNotifications
        {
            get
            {
                if (__gameNotifications == null)
                {
                    __gameNotifications = TheGame.ioc.getClass<Notifications.IGameNotifications>();
                }

                return __gameNotifications;
            }
        }

        /// <summary>
        /// Registers stat field providers and the game-start listeners. Environment, device, OS and
        /// the genuine-check flag are captured once here. The other providers are lambdas that read
        /// the current player when a stat is sent, so they follow the new player object after
        /// restart.
        /// </summary>
        private void initStat()
        {
            _eventDispatcher.addEventListener("game_start_received", gameStarted);
            _eventDispatcher.addEventListener("game_start_received", sendNotifications);
            string env = "Android";
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.environment, Stat.EventFieldType.pd, () => env);
            string device = SystemInfo.deviceModel;
            string os = SystemInfo.operatingSystem;
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.device, Stat.EventFieldType.pd16, () => device);
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.os_version, Stat.EventFieldType.pd16, () => os);
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.uid, Stat.EventFieldType.s, () => _server.userId);
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.lvl, Stat.EventFieldType.ui8, () => player.level);
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.heroes, Stat.EventFieldType.ui16, () => player.heroes.by_id.Count);
            // Fixed value computed once: 0 when the genuine check is unavailable, otherwise 1 if
            // Application.genuine is true and 0 if not.
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, "is_vip/ui16", (!Application.genuineCheckAvailable) ? 0 : (Application.genuine ? 1 : 0));
            // Sums the GOHero Weight of all heroes and truncates the total to int; for example,
            // 10.7 and 5.6 give 16. Every hero needs a GOHero attached by appendGOHero.
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.power_total, Stat.EventFieldType.ui32, delegate
            {
                double num = 0.0;
                Dictionary<string, PlayerHero> by_id = player.heroes.by_id;
                foreach (KeyValuePair<string, PlayerHero> item in by_id)
                {
                    num += item.Value.goHero.Weight;
                }

                return (int)num;
            });
            // Sums Weight only for team ids that exist in by_id; ids that are missing are skipped.
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.power_current, Stat.EventFieldType.ui32, delegate
            {
                double teamPower = 0.0;
                List<string> team = player.heroes.team;
                Dictionary<string, PlayerHero> heroesById = player.heroes.by_id;
                if (team != null)
                {
                    for (int i = 0; i < team.Count; i++)
                    {
                        if (heroesById.ContainsKey(team[i]))
                        {
                            teamPower += heroesById[team[i]].goHero.Weight;
                        }
                    }
                }

                return (int)teamPower;
            });
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.pvp_rating, Stat.EventFieldType.ui32, () => player.pvp.rating);
            // Reports "daily_01" when an active daily reward has that key, and "empty" otherwise;
            // the next four providers do the same for their own keys.
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.daily_01, Stat.EventFieldType.pd, delegate
            {
                if (player.daily_rewards != null)
                {
                    foreach (KeyValuePair<string, DailyReward> item in player.daily_rewards)
                    {
                        if (item.Key == "daily_01" && item.Value.active)
                        {
                            return item.Key;
                        }
                    }

                    return "empty";
                }

                return "empty";
            });
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.daily_02, Stat.EventFieldType.pd, delegate
            {
                if (player.daily_rewards != null)
                {
                    foreach (KeyValuePair<string, DailyReward> item in player.daily_rewards)
                    {
                        if (item.Key == "daily_02" && item.Value.active)
                        {
                            return item.Key;
                        }
                    }

                    return "empty";
                }

                return "empty";
            });
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.daily_03, Stat.EventFieldType.pd, delegate
            {
                if (player.daily_rewards != null)
                {
                    foreach (KeyValuePair<string, DailyReward> item in player.daily_rewards)
                    {
                        if (item.Key == "daily_03" && item.Value.active)
                        {
                            return item.Key;
                        }
                    }

                    return "empty";
                }

                return "empty";
            });
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.daily_04, Stat.EventFieldType.pd, delegate
            {
                if (player.daily_rewards != null)
                {
                    foreach (KeyValuePair<string, DailyReward> item in player.daily_rewards)
                    {
                        if (item.Key == "daily_04" && item.Value.active)
                        {
                            return item.Key;
                        }
                    }

                    return "empty";
                }

                return "empty";
            });
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.daily_05, Stat.EventFieldType.pd, delegate
            {
                if (player.daily_rewards != null)
                {
                    foreach (KeyValuePair<string, DailyReward> item in player.daily_rewards)
                    {
                        if (item.Key == "daily_05" && item.Value.active)
                        {
                            return item.Key;
                        }
                    }

                    return "empty";
                }

                return "empty";
            });
            // Counts heroes whose status is recovery, using the same rule as
            // getRecoveriedHeroesCount.
            _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, Stat.StatFieldsName.resting_heroes, Stat.EventFieldType.ui16, delegate
            {
                int num = 0;
                Dictionary<string, PlayerHero> by_id = player.heroes.by_id;
                foreach (KeyValuePair<string, PlayerHero> item in by_id)
                {
                    if (item.Value.status == GOHeroStatus.recovery)
                    {
                        num++;
                    }
                }

                return num;
            });
        }

        /// <summary>
        /// Clears the aggregator's registrations and removes both game-start listeners; initStat
        /// adds them again.
        /// </summary>
        private void shutdownStat()
        {
            _statDataAggregator.Shutdown();
            _eventDispatcher.removeEventListener("game_start_received", gameStarted);
            _eventDispatcher.removeEventListener("game_start_received", sendNotifications);
        }

        /// <summary>
        /// After game start, registers one global stat field for each server-provided stat_data
        /// key. gold_value and premium_value read the wallet. clan_id gives the parsed clan id, or
        /// 0 without a clan. Any other key reads its current stat_data value, or "error" if the key
        /// is gone. int.Parse throws when the clan id is not numeric.
        /// </summary>
        private void gameStarted(object obj)
        {
            if (_player.service_options == null || _player.service_options.stat_data == null)
            {
                return;
            }

            Dictionary<string, object> statData = _player.service_options.stat_data;
            foreach (KeyValuePair<string, object> item in statData)
            {
                string statKey = item.Key;
                _statDataAggregator.registerFieldValue(Stat.StatFieldsName.FieldGroups.Global, statKey, () => (statKey == "gold_value") ? ((object)_player.wealth.gold) : ((statKey == "premium_value") ? ((object)_player.wealth.premium) : ((statKey != "clan_id") ? (_player.service_options.stat_data.ContainsKey(statKey) ? _player.service_options.stat_data[statKey] : "error") : ((object)((_player.clan == null || string.IsNullOrEmpty(_player.clan.id)) ? 0 : int.Parse(_player.clan.id))))));
            }
        }

        /// <summary>
        /// Stamina is read before the merge and compared after it; the change is old minus new. For
        /// example, 100 before and 70 after sends 30. The event is also sent to the battle stamina
        /// group.
        /// </summary>
        [ServerMessageHandler("battle_finish")]
        private void battleStaminaChange(Dictionary<string, object> message)
        {
            List<PlayerHero> heroesForStat = getHeroesForStat(message);
            updateUsers(message);
            if (heroesForStat != null && heroesForStat.Count > 0)
            {
                for (int i = 0; i < heroesForStat.Count; i++)
                {
                    PlayerHero playerHero = heroesForStat[i];
                    PlayerHero hero = player.heroes.by_id[playerHero.id];
                    sendHeroStamina(hero, playerHero.stamina - hero.stamina, "battle_ended", 0, true);
                }
            }
        }

        /// <summary>
        /// The premium balance is captured before the merge. The absolute difference after it
        /// becomes the price, reported with zero stamina change for each affected hero; for
        /// example, 500 then 450 gives 50 for each hero.
        /// </summary>
        [ServerMessageHandler("hero_skip_time")]
        private void restoreStaminaChange(Dictionary<string, object> message)
        {
            List<PlayerHero> heroesForStat = getHeroesForStat(message);
            int premium = player.wealth.premium;
            updateUsers(message);
            if (heroesForStat != null && heroesForStat.Count > 0)
            {
                for (int i = 0; i < heroesForStat.Count; i++)
                {
                    sendHeroStamina(player.heroes.by_id[heroesForStat[i].id], 0, "prem_restore", Math.Abs(player.wealth.premium - premium));
                }
            }
        }

        /// <summary>
        /// Builds a stamina stat event. A negative change is sent as 0, heroes in recovery report
        /// current stamina 0, and the price field is added only when it is positive. The Global
        /// group is always used, and BattleHeroStamina is added for battles.
        /// </summary>
        private void sendHeroStamina(PlayerHero hero, int staminaChange, string reason, int prem = 0, bool isBattle = false)
        {
            Stat.StatEvent statEvent = new Stat.StatEvent(Stat.StatEventType.stamina_flow, new List<Stat.EventField>());
            statEvent.customFields.Add(new Stat.EventField("hero_id", Stat.EventFieldType.pd16, hero.id));
            statEvent.customFields.Add(new Stat.EventField("hero_lvl", Stat.EventFieldType.ui16, hero.l));
            statEvent.customFields.Add(new Stat.EventField("stamina_change", Stat.EventFieldType.ui16, (staminaChange <= 0) ? 0 : staminaChange));
            statEvent.customFields.Add(new Stat.EventField("current_stamina", Stat.EventFieldType.ui16, (hero.status == GOHeroStatus.recovery) ? 0 : hero.stamina));
            statEvent.customFields.Add(new Stat.EventField("reason", Stat.EventFieldType.pd16, reason));
            if (prem > 0)
            {
                statEvent.customFields.Add(new Stat.EventField("price", Stat.EventFieldType.ui16, prem));
            }

            List<Stat.StatFieldsName.FieldGroups> list = new List<Stat.StatFieldsName.FieldGroups>();
            list.Add(Stat.StatFieldsName.FieldGroups.Global);
            if (isBattle)
            {
                list.Add(Stat.StatFieldsName.FieldGroups.BattleHeroStamina);
            }

            _stat.sendEvent(statEvent, list.ToArray());
        }

        /// <summary>
        /// At game start, reports every received notification id with the reason "push_clicked",
        /// then clears the list so the same ids are not reported twice.
        /// </summary>
        private void sendNotifications(object obj)
        {
            List<string> receivedNotifications = _gameNotifications.getReceivedNotifications();
            sendNotificationsStat("push_clicked", receivedNotifications);
            _gameNotifications.clearReceivedNotifications();
        }

        /// <summary>
        /// Sends one stat event for each notification id; a null list sends nothing.
        /// </summary>
        private void sendNotificationsStat(string reason, List<string> receivedPush)
        {
            if (receivedPush == null)
            {
                return;
            }

            for (int i = 0; i < receivedPush.Count; i++)
            {
                Stat.StatEvent statEvent = new Stat.StatEvent(Stat.StatEventType.push_notification, new List<Stat.EventField>
                {
                    new Stat.EventField("push_id", Stat.EventFieldType.td16, receivedPush[i]),
                    new Stat.EventField("reason", Stat.EventFieldType.td16, reason)
                });
                _stat.sendEvent(statEvent, Stat.StatFieldsName.FieldGroups.Global);
            }
        }

        /// <summary>
        /// Must run before the merge: for each hero key in the delta's by_id part, it records the
        /// id and the hero's stamina before the update. It returns an empty list, never null, when
        /// there is no user part or no hero keys. A key for a hero not yet in by_id makes the
        /// indexer throw.
        /// </summary>
        private List<PlayerHero> getHeroesForStat(Dictionary<string, object> message)
        {
            List<PlayerHero> list = new List<PlayerHero>();
            Dictionary<string, object> userMessage = message.getUserFromEvent();
            if (userMessage == null)
            {
                return list;
            }

            List<string> heroKeys = findHeroes(userMessage, "heroes.by_id");
            if (heroKeys == null || heroKeys.Count == 0)
            {
                return list;
            }

            for (int i = 0; i < heroKeys.Count; i++)
            {
                string fieldName = ObjectUtils.getFieldName(heroKeys[i]);
                list.Add(new PlayerHero
                {
                    id = fieldName,
                    stamina = player.heroes.by_id[fieldName].stamina
                });
            }

            return list;
        }
    }
}
