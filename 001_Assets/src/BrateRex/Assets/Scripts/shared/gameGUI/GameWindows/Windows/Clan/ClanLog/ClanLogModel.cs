/*
 * Supplies the GUI with the clan activity log kept in player state. A clan state update whose keys
 * mention the log raises onClanLogUpdate. loadClanLog asks the user and clan libraries for the
 * users and rival clans the entries refer to. getMyClanLog builds display items from the log plus
 * whatever library data has arrived, so its results are fuller once the load events have fired.
 */
using System;
using Data.Server.Clan;
using Game;
using System.Collections.Generic;
using Data.Server;
using Data.GameObjects.Clan;
using Data.GameObjects;
using System.Linq;

namespace GameGUI.Windows.Clan
{
    public class ClanLogModel : ServerModel, IClanLogModel
    {
        const string LogTag = "ClanLogModel";
        ILog _log;
        IPlayerState _playerState;
        Data.ILocalization _localization;

        IClansLibrary _clansLibrary;
        IUsersLibrary _usersLibrary;

        public event Action onClanLogUpdate;
        public event Action onUsersInfoLoad;
        public event Action onClansInfoLoad;

        public ClanLogModel(ILog log, Server.IServer server, IPlayerState playerState, Data.ILocalization localization, IUsersLibrary usersLibrary, IClansLibrary clansLibrary) : base(log, server, false) {
            _log = log;
            _playerState = playerState;
            _localization = localization;

            _clansLibrary = clansLibrary;
            _usersLibrary = usersLibrary;
        }

        #region socket message handling
        [UserStateHandler("clan.state")]
        public void clanLogUpdate(Dictionary<string, object> serverEvent) {
            // Any key containing "log" as a substring triggers one notification; the break stops
            // repeat firing when several log keys arrive together.
            foreach (var key in serverEvent.Keys) {
                if (key.Contains("log")) {
                    if (onClanLogUpdate != null) {
                        onClanLogUpdate();
                    };
                    break;
                }
            }
        }
        #endregion


        public void loadUserInfo(List<string> user_id) 
        {
            _server.sendMessage(new SMLoadUserInfo(user_id));
        }

        public void loadClanLog() 
        {
            var log = _playerState.state.clan.state.log;

            var clanIds = new List<string>();
            var userIds = new List<string>();

            if (log.Any())
            {
                foreach (var item in log)
                {
                    // Join, kick, leave, promote and reduce entries refer to a user; war_finish
                    // entries refer to a rival clan.
                    if (item.type == ClanLogType.join || item.type == ClanLogType.kick || item.type == ClanLogType.leave || item.type == ClanLogType.promote || item.type == ClanLogType.reduce) {
                        userIds.Add(item.data.user_id.ToString());
                    }
                    if (item.type == ClanLogType.war_finish) {
                        clanIds.Add(item.data.rival_clan.ToString());
                    }
                }
            }

            // Ids are deduplicated before the request. The events are passed as delegates holding
            // their subscribers at this moment, so handlers must be attached before this is
            // called.
            _usersLibrary.getUsers(onUsersInfoLoad, false, true, userIds.Distinct().ToArray());
            _clansLibrary.getClans(onClansInfoLoad, clanIds.Distinct().ToArray());
        }

        public List<GOClanLog> getMyClanLog() 
        {
            var log = _playerState.state.clan.state.log;
            var res = new List<GOClanLog>();
            // Walks the stored log backwards, so the result is in the reverse of stored order.
            for (int i = log.Count - 1; i >= 0; i--) {
                var logItem = new GOClanLog {
                    type = log[i].type,
                    created_at = log[i].created_at
                };

                if (log[i].type == ClanLogType.join || log[i].type == ClanLogType.kick || log[i].type == ClanLogType.leave || log[i].type == ClanLogType.promote || log[i].type == ClanLogType.reduce) {
                    string id = log[i].data.user_id.ToString();
                    var userInfo = _usersLibrary.users.users_info;
                    // Users not yet loaded get an empty GOUserInfo, so the entry still shows with
                    // only its id.
                    logItem.memberInfo = new GOClanMember {
                        user = new GOUserInfoWrapper { id = id, data = userInfo.ContainsKey(id) ? userInfo[id] : new GOUserInfo() },
                        memberInfo = new GOClanMemberInfo {rank = log[i].data.rank}
                    };
                }
                else {
                    // Boss entries use the boss title key and all others the event title key, but
                    // only boss and event_finish entries are localized; the rest leave eventName
                    // untouched.
                    string key = log[i].type == ClanLogType.boss ? 
                        "dialog/boss/title/{0}" : 
                        "dialog/event/{0}/title";

                    if (log[i].type == ClanLogType.boss || log[i].type == ClanLogType.event_finish) {
                        _localization.tryLocalize(string.Format(key, log[i].data.event_ident), out logItem.eventName);
                    }
                    logItem.clanRating = log[i].data.rating;
                    logItem.rating_change = log[i].data.rating_change;
                    logItem.range = log[i].data.range;
                    logItem.stash = log[i].data.stash;
                    logItem.stash_change = log[i].data.stash_change;
                    logItem.place = log[i].data.place;
                }

                if (log[i].type == ClanLogType.war_finish) {
                    // The rival clan and victory flag are filled only if the clan library already
                    // holds that clan; victory means the integer 1.
                    if (_clansLibrary.clans.clan_users_info.ContainsKey(log[i].data.rival_clan.ToString()))
                    {
                        logItem.enemyClan = _clansLibrary.clans.clan_users_info[log[i].data.rival_clan.ToString()];
                        logItem.isVictory = log[i].data.victory == 1;
                    }
                }
                // Entries matching an already added one on created_at and type are skipped. Since
                // the walk runs backwards, the one later in stored order is kept.
                if ( ! res.Any(x => x.created_at == logItem.created_at && x.type == logItem.type)) {
                    res.Add(logItem);
                }
            }
            return res;
        }
    }
}
