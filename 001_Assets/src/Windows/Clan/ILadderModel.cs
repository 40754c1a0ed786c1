/*
 * Fetches four leaderboards (global and daily, for users and for clans) from the server and
 * publishes them as events. Each request method only sends a message. The handler bound by name in
 * its ServerMessageHandler attribute merges the reply into the shared users or clans library,
 * collects the ranked ids plus the player's own id or clan id, and asks the library to load their
 * info. The load callback builds the ranked list and the player's own entry, then raises the
 * matching update event. Null or empty replies are ignored, so no event fires for them.
 */
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.Server;
using Data.Server.Clan;
using Data.Server.UserInfo;
using Game;
using Server;
using System.Collections.Generic;
using System.Linq;

namespace GameGUI.Windows.Clan
{
    /// <summary>
    /// Registers LadderModel as the ILadderModel implementation in the IoC container.
    /// </summary>
    public class LadderModelReg : Core.IServiceInitializer {
        public LadderModelReg() {}
        public void registerServices(Core.IIoC ioc) {
            ioc.register<ILadderModel, LadderModel>();
        }
    }

    public class LadderModel : ServerModel, ILadderModel
    {
        private Core.IEventDispatcher _eventDispatcher;

        private IUsersLibrary _usersLibrary;
        private IClansLibrary _clansLibrary;

        private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        /// <summary>
        /// Log and server go to the ServerModel base, which supplies the _server the request
        /// methods send through.
        /// </summary>
        public LadderModel(ILog log, IServer server, Core.IEventDispatcher eventDispatcher, IUsersLibrary usersLibrary, IClansLibrary clansLibrary) : base(log, server)
        {
            _eventDispatcher = eventDispatcher;

            _usersLibrary = usersLibrary;
            _clansLibrary = clansLibrary;
        }

        #region Events

        /// <summary>
        /// Each event carries the ranked list, the player's own entry and a delta. Global ladders
        /// always pass 0; daily ladders pass the player's or clan's daily delta from the library.
        /// </summary>
        public event System.Action<List<GOUserInfoWrapper>, GOUserInfoWrapper, int> updateGlobalUsersLadder;
        public event System.Action<List<GOClanMeta>, GOClanMeta, int> updateGlobalClansLadder;

        public event System.Action<List<GOUserInfoWrapper>, GOUserInfoWrapper, int> updateDailyUsersLadder;
        public event System.Action<List<GOClanMeta>, GOClanMeta, int> updateDailyClansLadder;

        #endregion

        #region Ladders

        /// <summary>
        /// Only sends the request; results come back through the handlers below, not as a return
        /// value.
        /// </summary>
        public void userGlobalLadder()
        {
            _server.sendMessage(new SMUserLadder());
        }

        public void clanGlobalLadder()
        {
            _server.sendMessage(new SMClanLadder());
        }

        public void userDailyLadder()
        {
            _server.sendMessage(new SMUserDailyLadder());
        }

        public void clanDailyLadder()
        {
            _server.sendMessage(new SMClanDailyLadder());
        }

        #endregion

        #region ServerHandlers

        [ServerMessageHandler("user_ladder")]
        public void usersUpdate(Dictionary<string, object> serverEvent)
        {
            // The merge runs before the ids are read, so the ladder lists reflect the new payload.
            if (serverEvent != null && serverEvent.Any())
            {
                Common.MergeObject.mergeObject(_usersLibrary.users, serverEvent, Common.MergeObject.MergeCommand.Merge);

                // Copies the list so the player's id can be added without altering the library's
                // ladder. The player's own record is requested even when unranked, because the
                // callback reads it for myUser.
                List<string> ids = new List<string>(_usersLibrary.users.ladders.user_ladder);
                if (!ids.Contains(_playerState.instance.id))
                {
                    ids.Add(_playerState.instance.id);
                }
                _usersLibrary.getUsers(usersGlobalInfoLoaded, false, true, ids.ToArray());

                // Only the global user handler dispatches profile_update, once per ranked id.
                foreach (var user in _usersLibrary.users.ladders.user_ladder)
                {
                    _eventDispatcher.executeEvent("profile_update", user);
                }
            }
        }

        [ServerMessageHandler("user_daily_ladder")]
        public void usersDailyUpdate(Dictionary<string, object> serverEvent)
        {
            if (serverEvent != null && serverEvent.Any())
            {
                Common.MergeObject.mergeObject(_usersLibrary.users, serverEvent, Common.MergeObject.MergeCommand.Merge);

                // Daily entries are objects with id and power_delta, so the ids are projected out
                // here.
                List<string> ids = new List<string>(_usersLibrary.users.ladders.user_daily_ladder.Select(x => x.id).ToList());
                if (!ids.Contains(_playerState.instance.id))
                {
                    ids.Add(_playerState.instance.id);
                }
                _usersLibrary.getUsers(usersDailyInfoLoaded, false, true, ids.ToArray());
            }
        }

        [ServerMessageHandler("clan_ladder")]
        public void clansUpdate(Dictionary<string, object> serverEvent)
        {
            if (serverEvent != null && serverEvent.Any())
            {
                Common.MergeObject.mergeObject(_clansLibrary.clans, serverEvent, Common.MergeObject.MergeCommand.Merge);

                List<string> ids = new List<string>(_clansLibrary.clans.ladders.clan_ladder);
                // The player's clan id is added only when in a clan; otherwise no own entry is
                // requested and the callback passes null.
                if (ClanGOHelper.isPlayerInClan && !ids.Contains(_playerState.instance.state.clan.id))
                {
                    ids.Add(_playerState.instance.state.clan.id);
                }
                _clansLibrary.getClans(clansGlobalInfoLoaded, ids.ToArray());
            }
        }

        [ServerMessageHandler("clan_daily_ladder")]
        public void clansDailyUpdate(Dictionary<string, object> serverEvent)
        {
            if (serverEvent != null && serverEvent.Any())
            {
                Common.MergeObject.mergeObject(_clansLibrary.clans, serverEvent, Common.MergeObject.MergeCommand.Merge);

                List<string> ids = new List<string>(_clansLibrary.clans.ladders.clan_daily_ladder.Select(x => x.id).ToList());
                if (ClanGOHelper.isPlayerInClan && !ids.Contains(_playerState.instance.state.clan.id))
                {
                    ids.Add(_playerState.instance.state.clan.id);
                }
                _clansLibrary.getClans(clansDailyInfoLoaded, ids.ToArray());
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Expects users_info to hold every ranked id and the player's id after loading, since the
        /// indexer throws on a missing key.
        /// </summary>
        private void usersGlobalInfoLoaded()
        {
            List<GOUserInfoWrapper> ladder = new List<GOUserInfoWrapper>();

            foreach (var r in _usersLibrary.users.ladders.user_ladder)
            {
                var user = new GOUserInfoWrapper
                {
                    id = r,
                    data = _usersLibrary.users.users_info[r],
                };
                ladder.Add(user);
            }

            var myUser = new GOUserInfoWrapper
            {
                id = _playerState.instance.id,
                data = _usersLibrary.users.users_info[_playerState.instance.id],
            };

            updateGlobalUsersLadder?.Invoke(ladder, myUser, 0);
        }

        /// <summary>
        /// Builds the same shape as the global callback, but each entry also carries that day's
        /// power_delta.
        /// </summary>
        private void usersDailyInfoLoaded()
        {
            List<GOUserInfoWrapper> ladder = new List<GOUserInfoWrapper>();

            foreach (var r in _usersLibrary.users.ladders.user_daily_ladder)
            {
                var user = new GOUserInfoWrapper
                {
                    id = r.id,
                    data = _usersLibrary.users.users_info[r.id],
                    power_delta = r.power_delta,
                };
                ladder.Add(user);
            }

            var myUser = new GOUserInfoWrapper
            {
                id = _playerState.instance.id,
                data = _usersLibrary.users.users_info[_playerState.instance.id],
            };

            updateDailyUsersLadder?.Invoke(ladder, myUser, _usersLibrary.users.ladders.my_daily_delta);
        }

        /// <summary>
        /// Builds clan metas from clan_users_info in ladder order; myClan stays null when the
        /// player has no clan.
        /// </summary>
        private void clansGlobalInfoLoaded()
        {
            List<GOClanMeta> ladder = new List<GOClanMeta>();

            foreach (var r in _clansLibrary.clans.ladders.clan_ladder)
            {
                var clan = new GOClanMeta( _clansLibrary.clans.clan_users_info[r] );
                ladder.Add(clan);
            }

            GOClanMeta myClan = null;
            if (ClanGOHelper.isPlayerInClan)
            {
                myClan = new GOClanMeta( _clansLibrary.clans.clan_users_info[_playerState.instance.state.clan.id] );
            }

            updateGlobalClansLadder?.Invoke(ladder, myClan, 0);
        }

        private void clansDailyInfoLoaded()
        {
            List<GOClanMeta> ladder = new List<GOClanMeta>();

            foreach (var r in _clansLibrary.clans.ladders.clan_daily_ladder)
            {
                // power_delta is set through an object initializer after the constructor has run.
                var clan = new GOClanMeta(_clansLibrary.clans.clan_users_info[r.id]){ power_delta = r.power_delta };
                ladder.Add(clan);
            }

            GOClanMeta myClan = null;
            if (ClanGOHelper.isPlayerInClan)
            {
                myClan = new GOClanMeta( _clansLibrary.clans.clan_users_info[_playerState.instance.state.clan.id] );
            }

            updateDailyClansLadder?.Invoke(ladder, myClan, _clansLibrary.clans.ladders.my_clan_daily_delta);
        }

        #endregion
    }
}
