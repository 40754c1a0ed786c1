/*
 * Presents the player's treasure hunt state to the UI and sends the player's treasure hunt actions
 * to the server. Every query reads the live thunt object from the player state, so answers follow
 * the latest server update without any copy kept here. Requests go out through the server or
 * through the input-blocking UI client. Server pushes arrive through the attribute-tagged
 * handlers, which raise the C# events that windows listen to. The _isActive flag remembers
 * availability from the previous update so that onEventFinished fires only when availability
 * changes from true to false.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Core;

using Data.GameObjects;

using Game;
using Game.Auxiliary;
using Game.Requirements;
using Game.TreasureHunt.Event;

using Server;
using Server.Auxiliary;


#endregion

namespace GameGUI.Windows.TreasureHunt {
    /// <summary>
    /// Binds ITreasureHuntModel to this model in the IoC container.
    /// </summary>
    public class TreasureHuntModellReg : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            ioc.register<ITreasureHuntModel, TreasureHuntModel>();
        }
    }

    /// <summary>
    /// Модель Охоты за сокровищами.
    /// </summary>
    public class TreasureHuntModel : ServerModel, ITreasureHuntModel {
        #region Constants and Variables

        /// <summary>
        /// Raised only by the handlers below, and only when at least one listener is attached.
        /// </summary>
        public event Action onDataUpdate;
        public event Action onMissionDataUpdate;
        public event Action onLogUpdate;
        public event Action onEventFinished;

        /// <summary>
        /// Currency the player data. Don't change this property, replacing the new player data.
        /// </summary>
        protected GOTreasureHunt thunt {
            // Looked up on every access, so it follows any replacement of the player state; it may
            // be null before the state arrives.
            get {
                return _playerState.state.thunt;
            }
        }

        private const string SaveLastWinSave = "treasure_hunt_info.json";

        private readonly IPlayerState _playerState;
        /// <summary>
        /// Resolved lazily on first use of instance; only getRequirements reads it.
        /// </summary>
        private readonly LazyInjection<ISimpleLibrary<TreasureHuntEventTemplate>> _thuntEventLibrary = new LazyInjection<ISimpleLibrary<TreasureHuntEventTemplate>>();

        private readonly IUsersLibrary _usersLibrary;
        private readonly IServerTime _serverTime;
        private readonly Platform.IPlatformStuff _platform;
        private readonly IGameModel _gameModel;
        private readonly IClientWithUI _clientWithUI;
        /// <summary>
        /// Availability as of the last thunt update, compared with the fresh value to detect the
        /// event ending.
        /// </summary>
        private bool _isActive;

        #endregion

        public TreasureHuntModel(ILog log,
                                 IServer server,
                                 IPlayerState playerState,
                                 IUsersLibrary usersLibrary,
                                 IServerTime serverTime,
                                 Platform.IPlatformStuff platform,
                                 IGameModel gameModel,
                                 IClientWithUI clientWithUI)
            : base(log, server) {
            _playerState = playerState;
            _usersLibrary = usersLibrary;
            _serverTime = serverTime;
            _platform = platform;
            _gameModel = gameModel;
            _clientWithUI = clientWithUI;
            // Seeding from the current state means an event that is already available and then
            // ends at the first update still raises onEventFinished.
            _isActive = isEventsAvalible();
        }

        /// <summary>
        /// Запуск на сервере события.
        /// </summary>
        /// <param name="id">Идент.</param>
        /// <param name="callback">Обратный вызов.</param>
        public void runEvent(string id, Action<ServerAnswer> callback = null) {
            // Goes through the UI client, which blocks input while the server answers; callback
            // may be null.
            _clientWithUI.sendWithUIBlock(new Data.Server.TreasureHunt.SM_TH_RunEvent(id),
                callback);
        }

        /// <summary>
        /// Загружает журнал с сервера.
        /// </summary>
        public void getLog() {
            _server.sendMessage(new Data.Server.TreasureHunt.SM_TH_GetLog());
        }

        /// <summary>
        /// Просит отдать сервер награды.
        /// </summary>
        /// <param name="onDone">Колбэк, когда пришли награды.</param>
        public void claim(Action<RecompenseHelper> onDone) {
            // The reply is converted to rewards before onDone runs; the error handler does
            // nothing, so onDone is not called on an error reply.
            _server.sendMessage(new Data.Server.TreasureHunt.SM_TH_Claim(),
                                (command, message) => { onDone(message.rewardFromUser()); },
                                error => { },
                                true);
        }

        public bool isEventsActive() {
            // Active needs the state, the available list and the active event record to exist, and
            // the server time must not be past expired_at; a time equal to expired_at still counts
            // as active.
            if (thunt == null || thunt.available == null || thunt.event_active == null) {
                return false;
            }
            if (_serverTime.nowTimestamp > thunt.event_active.expired_at) {
                return false;
            }

            return true;
        }

        public bool isEventsAvalible() {
            if (!isEventsActive()) {
                return false;
            }
            // Example: an active event with an empty available list gives false.
            return thunt.available.Count > 0;
        }

        public bool isEventAvalible(string id) {
            if (!isEventsAvalible()) {
                return false;
            }
            // True only for the id held in thunt.active, and only while events are available.
            if (thunt.active == null || thunt.active.ident != id) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// В наличии есть награды?
        /// </summary>
        /// <returns><c>true</c>, if current reward was hased, <c>false</c> otherwise.</returns>
        public bool hasCurrentReward() {
            // Only checks that a reward list exists; an empty list still counts as a reward.
            if (thunt != null && thunt.rewards != null && thunt.rewards.rewards != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Загружает журнал и пользователей.
        /// </summary>
        /// <param name="onLoad">Колбэк, когда подгрузим.</param>
        public void loadLogUsersInfo(Action onLoad) {
            // Without state or log the method returns early and onLoad is never called.
            if (thunt == null || thunt.log == null) {
                return;
            }
            // Distinct keeps one entry per user even when a user has several log records.
            var usersToLoadInfo = (thunt.log.Select(e => e.user_id).Distinct()).ToArray();
            // Asks for full info rather than online status, with strongUpdate true so already
            // cached profiles are fetched again.
            _usersLibrary.getUsers(onLoad, false, true, usersToLoadInfo);
        }

        /// <summary>
        /// Получить время до окончания текущего события.
        /// </summary>
        /// <returns>The time left.</returns>
        public long getTimeLeft() {
            if (thunt == null || thunt.event_active == null) {
                return 0;
            }
            // Expiry minus current server time; the result turns negative once the event is past
            // its expiry.
            return (int)(thunt.event_active.expired_at - _serverTime.nowTimestamp);
        }

        /// <summary>
        /// Gets the requirements of the first event.
        /// </summary>
        /// <returns>The requirements.</returns>
        public List<Requirement> getRequirements() {
            List<string> keys = new List<string>(_thuntEventLibrary.instance.keys);
            // Sorting makes the choice independent of the library's key order: the template whose
            // key sorts first supplies the requirements.
            keys.Sort();
            return _thuntEventLibrary.instance.itemById(keys[0]).reqs;
        }

        /// <summary>
        /// Собственно метод обработчика server update events.
        /// </summary>
        /// <param name="serverEvent">Server event.</param>
        [UserStateHandler("thunt")]
        public void treasureHuntUpdate(Dictionary<string, object> serverEvent) {
            if (onDataUpdate != null) {
                onDataUpdate();
            }
            // Recomputed after the listeners have run. Example: previous true and now false fires
            // onEventFinished once, then the flag stays false so later updates stay silent.
            bool isActive = isEventsAvalible();
            if (!isActive && _isActive && onEventFinished != null) {
                onEventFinished();
            }
            _isActive = isActive;
        }

        /// <summary>
        /// Only forwards mission updates to listeners; the payload is not read.
        /// </summary>
        [UserStateHandler("missions.active")]
        public void missionsAciveUpdate(Dictionary<string, object> serverEvent) {
            if (onMissionDataUpdate != null) {
                onMissionDataUpdate();
            }
        }

        /// <summary>
        /// Обработчик для загрузки журнала.
        /// </summary>
        /// <param name="serverEvent">Server event.</param>
        [ServerMessageHandler("treasure_hunt_data")]
        public void treasureHuntLogUpdate(Dictionary<string, object> serverEvent)
        {
            if (onLogUpdate != null) {
                onLogUpdate();
            }
        }

        /// <summary>
        /// Duration of event.
        /// </summary>
        public long duration
        {
            get
            {
                // 0 when there is no state or no active event record.
                return thunt == null || thunt.event_active == null ? 0 : thunt.event_active.duration;
            }
        }
    }
}
