/*
 * Keeps the clan-league view in step with the server by merging each clan_division_info event into
 * one cached DivisionMessage and recomputing league, division, thresholds and leagueOrder before
 * onDivisionUpdate fires. getDivisionInfo then detects a league change against remote storage and
 * asks the clans library for the division's clans and their war targets. loadClanList turns that
 * reply into ordered GOClanMeta entries with war state and cooldown. A division message must
 * arrive first, since these steps read leagueOrder, myDivisionId and the merged meta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects.Clan;
using Data.GameObjects.League;
using Data.Server;
using Data.Server.Clan;
using Facebook.Unity;
using Game;
using Platform;
using Server;

namespace GameGUI.Windows.Clan
{
    public class LeagueModel : ServerModel, ILeagueModel
    {
        private const string LogTag = "LeagueModel";

        /// <summary>
        /// Remote key holding the clan id and league id last recorded by checkLastLeagueInfo.
        /// </summary>
        private const string LastLeagueRemoteKey = "last_leagueInfo";
        /// <summary>
        /// Passed to localLoad and localSave, not remote storage; it holds the per-season flag that
        /// the stash result was shown.
        /// </summary>
        private const string RemoteLeagueDataFile = "league_storage";

        readonly LazyInjection<IPlayerState>        _playerState = new LazyInjection<IPlayerState>();
        private ILog                                _log = null;
        readonly LazyInjection<IGameModel>          _gameModel    = new LazyInjection<IGameModel>();

        readonly LazyInjection<IClansLibrary>       _clansLibrary = new LazyInjection<IClansLibrary>();
        readonly IServerTime                        _serverTime = null;
        
        /// <summary>
        /// Single cached server state: each event is merged into this instance rather than
        /// replacing it, and every getter reads from it.
        /// </summary>
        private DivisionMessage                     divisionMessage = new DivisionMessage();

        private int? _demotion;
        private int? _promotion;
        private int _clanCount;
        
        private string _myleague;
        /// <summary>
        /// Set by checkLastLeagueInfo: 0 when unchanged, -1 when the current league sits earlier in
        /// leagueOrder than the saved one, 1 otherwise.
        /// </summary>
        private int _changeLeague;
        

        public long seasonEnd { get { return divisionMessage.meta.season.ended_at; } }
        public string myLeague { get { return _myleague; } }
        public string lastLeague { get; private set; }
        public int changeLeague { get { return _changeLeague; } }
        public int demotion { get { return _demotion ?? 0; } }
        public int promotion { get { return _promotion ?? 0; } }
        public int clanCount { get { return _clanCount; } }
        public List<LeagueRibbonInfo> leagueOrder { get; private set; }

        public string myDivisionId { get; private set; }
        
        
        
        public event Action onWarInitError;
        public event Action onDivisionUpdate;
        public event Action<List<GOClanMeta>> onClanInfoLeagueReceived;

        public LeagueModel(ILog log, IServer server, IPlatformStuff platform, IServerTime serverTime) : base(log, server)
        {
            _log = log;
            _serverTime = serverTime;
        }

        public void clanWarInit(string clanId, int time)
        {
            _server.sendMessage(new SMClanInitWar(clanId, time));
        }

        [UserStateHandler("service_clan.result")]
        public void serveceClanResult(Dictionary<string,object> resultDict)
        {
            if (resultDict == null)
                return;
            
            // Needs both keys; as string turns a non-string message into null, so only the exact
            // text clans_on_war raises the event and other results are dropped.
            if (resultDict.ContainsKey("status") 
                && resultDict.ContainsKey("message") 
                && resultDict["message"] as string == "clans_on_war" 
                && onWarInitError != null)
            {
                onWarInitError();
            }
        }

        [ServerMessageHandler("clan_division_info")]
        public void divisionMessageHandler(Dictionary<string, object> serverEvent)
        {
            // Merge first, then recompute the cached values, so onDivisionUpdate subscribers
            // already see the new league, division id and leagueOrder.
            Common.MergeObject.mergeObject(divisionMessage, serverEvent);
            
            cacheMyLeagueParameters();
            
            if (onDivisionUpdate != null)
                onDivisionUpdate();
        }

        /// <summary>
        /// Refreshes changeLeague and, if our clan is listed in the current division, requests clan
        /// info; the finished list arrives through onClanInfoLeagueReceived after loadClanList runs
        /// as the library callback.
        /// </summary>
        public void getDivisionInfo()
        {
            var divisionName = divisionMessage.meta.division;

            // Runs before the division checks, so the league-change flag updates even when the
            // division is missing or lacks our clan.
            checkLastLeagueInfo();
            
            if (divisionMessage.divisions.ContainsKey(divisionName) && divisionMessage.divisions[divisionName].clans != null)
            {
                var curDivider = divisionMessage.divisions[divisionName].clans;
                
                // loadClanList looks up our clan's entry to derive war states, so nothing is
                // requested without it.
                if (!curDivider.ContainsKey(_playerState.instance.state.clan.id))
                {
                    _log.Log(LogTag, "Division doesn't contains our clan!");
                    return;
                }
  
                // Counted from order, not from the clans map; loadClanList stops at the first
                // order id the map lacks.
                _clanCount = divisionMessage.divisions[divisionName].order.Count;
                
                List<string> clanIdsList =
                    divisionMessage.divisions[divisionName].order.Select(clanId => clanId.ToString()).ToList();
                
                // War targets can be outside this division, so they are fetched too and
                // loadClanList can resolve their names.
                foreach (var clan in curDivider.Values)
                {
                    if (clan.war != null && !string.IsNullOrEmpty(clan.war.target))
                    {
                        clanIdsList.Add(clan.war.target);
                    }
                }
                
                // Distinct drops repeats, e.g. two clans at war with the same target.
                _clansLibrary.instance.getClans(loadClanList,clanIdsList.Distinct().ToArray());
            }
        }

        /// <summary>
        /// Returns place and stash change from the last season_finish log entry while it is fresh
        /// and not marked seen for this season; otherwise (-1, -1).
        /// </summary>
        public KeyValuePair<int, int> getLastLeagueStash()
        {
            if (_playerState.instance.state != null && _playerState.instance.state.clan != null && 
                _playerState.instance.state.clan.state != null)
            {
                LocalLeagueStorage localInfo = _gameModel.instance.localLoad<LocalLeagueStorage>(RemoteLeagueDataFile);
                // A seen flag saved under another season id does not count, so the result shows
                // once per season until seenLastLeagueStash is called.
                if (localInfo == null || localInfo.seenStash == false || localInfo.seasonId != divisionMessage.meta.season.id)
                {
                    var logs = _playerState.instance.state.clan.state.log;
                    var curLog = logs.LastOrDefault(x => x.type == ClanLogType.season_finish);
                
                    if (curLog != null)
                    {
                        long timestamp;
                        // created_at is a string; if it fails to parse, (-1, -1) is returned.
                        if (long.TryParse(curLog.created_at, out timestamp))
                        {
                            long duration = GUIUtils.lightConvertDate(ClanGOHelper.playerClanData.league.duration);
                
                            var nowTime = Utils.unixTimeStampToDateTime(_serverTime.nowTimestamp);
                            var stashStartTime = Utils.unixTimeStampToDateTime(timestamp);
                
                            double diffInSeconds = (nowTime - stashStartTime).TotalSeconds;

                            var stashEndTime = ClanGOHelper.getCurrentStashByTime(Utils.unixTimeStampToDateTime(divisionMessage.meta.season.started_at));
                            // All must hold: positive duration, log younger than it, and now
                            // before the stash cutoff. E.g. duration 86400 with a log 3600 s old
                            // passes; at 90000 s it fails.
                            if (duration > 0 && diffInSeconds < duration && nowTime < stashEndTime)
                            {
                                return new KeyValuePair<int, int>(curLog.data.place, curLog.data.stash_change);
                            }
                        }
                    }
                }
            }

            return new KeyValuePair<int, int>(-1, -1);
        }

        /// <summary>
        /// Overwrites the local file for the current season id, so getLastLeagueStash returns (-1,
        /// -1) until the season id changes.
        /// </summary>
        public void seenLastLeagueStash()
        {
            _gameModel.instance.localSave(
                new LocalLeagueStorage() {seenStash = true, seasonId = divisionMessage.meta.season.id},
                RemoteLeagueDataFile);
        }
        
        /// <summary>
        /// Library callback: walks the division order and builds one GOClanMeta per clan with
        /// position, war, cooldowns, war state and player flag.
        /// </summary>
        private void loadClanList()
        {
            var clanMetaList = new List<GOClanMeta>();
            
            var curDiv = divisionMessage.divisions[myDivisionId].clans;
            var playerClan =curDiv[_playerState.instance.state.clan.id];
            
            for(var i = 0; i < _clanCount; i++)
            {
                var curClanId = divisionMessage.divisions[myDivisionId].order[i];
                if (!curDiv.ContainsKey(curClanId.ToString()))
                {
                    _log.Log(LogTag, "Order and clanList asyc");
                    // Stops at the first mismatch, so later clans in the order are left out.
                    break;
                }
                
                var curLeagueClan = curDiv[curClanId.ToString()];

                var curClanInfoLibrary = _clansLibrary.instance.clans.clan_users_info;
                // Clans the library did not return get an empty GOClanInfo instead of being
                // skipped.
                var curClanUserInfo = curClanInfoLibrary.ContainsKey(curClanId.ToString()) ? curClanInfoLibrary[curClanId.ToString()] : new GOClanInfo();

                var curGOClanMeta = new GOClanMeta(curClanUserInfo)
                {
                    position = i + 1,
                    war = curLeagueClan.war,
                    cooldowns = curLeagueClan.cooldowns
                };

                if (curLeagueClan.id == playerClan.id)
                {
                    curGOClanMeta.isPlayerClan = true;
                }

                Int64 curentCooldown;
                ClanWarState warState;

                getClanWarState(curLeagueClan, playerClan, out warState, out curentCooldown);

                curGOClanMeta.clanWarState = warState;
                curGOClanMeta.curentCooldown = curentCooldown;

                // A target of "0" counts as no target; unresolved names become "unknow", written
                // into the division data itself.
                if (curLeagueClan.war != null && !string.IsNullOrEmpty(curLeagueClan.war.target) && curLeagueClan.war.target != "0")
                {
                    curLeagueClan.war.targetName = _clansLibrary.instance.clans.clan_users_info.ContainsKey(curLeagueClan.war.target) ?
                        _clansLibrary.instance.clans.clan_users_info[curLeagueClan.war.target].name : 
                        "unknow";
                }

                clanMetaList.Add(curGOClanMeta);
            }

            if (onClanInfoLeagueReceived != null)
                onClanInfoLeagueReceived(clanMetaList);
        }

        /// <summary>
        /// Rebuilds only when unset or forced. Walks next links from the league after the default;
        /// leagues up to and including current_max_league are active and get division counts, later
        /// ones get an estimated clansInDivision.
        /// </summary>
        public void calculateLeagueOrder(bool strongUpdateLeague = false)
        {
            if (leagueOrder == null || strongUpdateLeague)
            {
                leagueOrder = new List<LeagueRibbonInfo>();

                var curLeague = ClanGOHelper.playerClanData.league.leagues[ClanGOHelper.playerClanData.league.@default];

                var len = ClanGOHelper.playerClanData.league.size;
                var curLeagueId = curLeague.next;
                var isActive = true;
                var ind = 0;

                if (ClanGOHelper.playerClanData.league.@default == divisionMessage.meta.current_max_league)
                {
                    isActive = false;
                }

                while (!string.IsNullOrEmpty(curLeagueId))
                {
                    var newRibbon = new LeagueRibbonInfo() 
                    { 
                        id = curLeagueId, 
                        isActive = isActive, 
                        ind = ind, 
                        divisionCount = 0,
                        clansInDivision = ClanGOHelper.playerClanData.league.size,
                        color = ClanGOHelper.playerClanData.league.leagues[curLeagueId].color,
                        imgName = ClanGOHelper.playerClanData.league.leagues[curLeagueId].img,
                        clansInMaxLeague = divisionMessage.meta.current_max_league_count
                    };
                        
                    // Without meta.leagues every ribbon stays active, with divisionCount 0 and
                    // clansInDivision equal to the league size.
                    if (divisionMessage.meta.leagues != null)
                    {
                        if (divisionMessage.meta.leagues.ContainsKey(curLeagueId) && isActive)
                            newRibbon.divisionCount = divisionMessage.meta.leagues[curLeagueId];
                        
                        if (isActive == false)
                        {
                            // The player's league promotion, unless that league is unknown or
                            // holds the -1 sentinel, when the global promotion applies; every
                            // inactive ribbon uses this same value.
                            var prom = !ClanGOHelper.playerClanData.league.leagues.ContainsKey(myLeague) ||
                                ClanGOHelper.playerClanData.league.leagues[myLeague].promotion == -1 ? 
                                ClanGOHelper.playerClanData.league.promotion : 
                                ClanGOHelper.playerClanData.league.leagues[myLeague].promotion;

                            double? num = 2 * prom;
                            double? val = len / num;
                            // With len 10 and prom 2: val = 10 / 4 = 2.5, ceil(1.5) * 10 + 1 = 21,
                            // beating ceil(5) = 5. With prom 5: val = 1, ceil(0) * 10 + 1 = 1, so
                            // the half-size floor 5 wins.
                            newRibbon.clansInDivision = (int) Math.Max(Math.Ceiling(val.Value - 1) * len + 1,
                                Math.Ceiling(len / 2.0));
                        }

                        // Checked after the ribbon is built, so current_max_league itself stays
                        // active and only leagues after it are inactive.
                        if (curLeagueId == divisionMessage.meta.current_max_league)
                        {
                            isActive = false;
                        }
                    }

                    leagueOrder.Add(newRibbon);

                    curLeague = ClanGOHelper.playerClanData.league.leagues[curLeagueId];
                    curLeagueId = curLeague.next;
                    ind++;

                    // Caps the walk at 100 ribbons so a cycle in next links cannot loop forever.
                    if (ind == 100)
                        break;
                }
            }
        }

        /// <summary>
        /// League falls back to the default when the server sends none; leagueOrder is then
        /// rebuilt, and global demotion and promotion are overridden by the league's own values
        /// unless they are -1.
        /// </summary>
        private void cacheMyLeagueParameters()
        {
            _myleague = string.IsNullOrEmpty(divisionMessage.meta.league) ? 
                ClanGOHelper.playerClanData.league.@default : 
                divisionMessage.meta.league;
            myDivisionId = divisionMessage.meta.division;
            
            calculateLeagueOrder(true);

            _demotion = ClanGOHelper.playerClanData.league.demotion;
            _promotion = ClanGOHelper.playerClanData.league.promotion;
            if (ClanGOHelper.playerClanData.league.leagues.ContainsKey(myLeague))
            {
                var leagueData = ClanGOHelper.playerClanData.league.leagues[myLeague];
                
                if (leagueData.demotion != -1) 
                    _demotion = leagueData.demotion;

                if (leagueData.promotion != -1) 
                    _promotion = leagueData.promotion;
            }
        }

        /// <summary>
        /// Compares the current league with the pair saved for this clan, then saves whenever
        /// league or clan differs, so a change is reported only on the first call after it; later
        /// calls reset changeLeague to 0.
        /// </summary>
        private void checkLastLeagueInfo()
        {
            string exampleId = _playerState.instance.state.clan.id;

            var lastSavedLeague = _gameModel.instance.remoteLoad<RemoteLeagueStorage>(LastLeagueRemoteKey);

            _changeLeague = 0;
            if (lastSavedLeague != null && !string.IsNullOrEmpty(lastSavedLeague.leagueId) && 
                _myleague != lastSavedLeague.leagueId && 
                exampleId == lastSavedLeague.clanId)
            {
                var curLeague = leagueOrder.FirstOrDefault(x => x.id == _myleague);
                var savedLeague = leagueOrder.FirstOrDefault(x => x.id == (lastSavedLeague.leagueId));

                // Leagues absent from leagueOrder, such as the default, count as -1. E.g. saved
                // default (-1) and current at ind 0: 0 < -1 is false, so changeLeague becomes 1.
                if ((curLeague?.ind ?? -1) < (savedLeague?.ind ?? -1))
                {
                    _changeLeague = -1;
                }
                else
                {
                    _changeLeague = 1;
                }

                lastLeague = lastSavedLeague.leagueId;
            }

            if (lastSavedLeague == null || _myleague != lastSavedLeague.leagueId ||
                exampleId != lastSavedLeague.clanId)
            {
                RemoteLeagueStorage newRemoteData = new RemoteLeagueStorage() {clanId = exampleId, leagueId = _myleague};
                _gameModel.instance.remoteSave(LastLeagueRemoteKey, newRemoteData);
            }
        }

        /// <summary>
        /// Priority: a clan already at war; then for our own clan defend, then born protection,
        /// else player_clan; for others, missing war rights, then our own war, then available
        /// refined by cooldowns. Missing cooldown keys count as 0, meaning none.
        /// </summary>
        private void getClanWarState(LeagueClan otherClan, LeagueClan myClan, out ClanWarState warState, out Int64 curentCooldown)
        {
            curentCooldown = 0;
            warState = ClanWarState.available_in_cooldown;
            
            var warDefendCooldown = otherClan.cooldowns.ContainsKey("war_defend") ? otherClan.cooldowns["war_defend"].expired_at : 0;
            var warBornCoooldown = otherClan.cooldowns.ContainsKey("war_born") ? otherClan.cooldowns["war_born"].expired_at : 0;
            var warAttackCooldown = myClan.cooldowns.ContainsKey("war_attack") ? myClan.cooldowns["war_attack"].expired_at : 0;

            if (otherClan.war != null && !string.IsNullOrEmpty(otherClan.war.target))
            {
                warState = ClanWarState.clan_in_war;
            }
            else if (otherClan.id == myClan.id)
            {
                if (warDefendCooldown > 0 && Utils.unixTimeStampToDateTime(warDefendCooldown) > _serverTime.now)
                {
                    warState = ClanWarState.protected_defend;
                    curentCooldown = warDefendCooldown;
                }
                else if (warBornCoooldown > 0 && Utils.unixTimeStampToDateTime(warBornCoooldown) > _serverTime.now)
                {
                    warState = ClanWarState.protected_born;
                    curentCooldown = warBornCoooldown;
                }
                else
                {
                    warState = ClanWarState.player_clan;
                }
            }
            else
            {
                if (!ClanGOHelper.PlayerRights.canStartWar)
                {
                    warState = ClanWarState.available_not_leader;
                }
                else if (myClan.war != null && !string.IsNullOrEmpty(myClan.war.target))
                {
                    warState = ClanWarState.available_in_war;
                }
                else
                {
                    warState = ClanWarState.available;

                    // Each call takes over only when its expiry is later than the current one and
                    // still in the future, so the latest cooldown wins and ties keep the earlier
                    // state. E.g. attack at 1000 and defend at 1500, both future, give
                    // protected_defend with 1500.
                    checkCooldown(ref warState, ClanWarState.available_in_cooldown, ref curentCooldown, warAttackCooldown);
                    checkCooldown(ref warState, ClanWarState.protected_defend, ref curentCooldown, warDefendCooldown);
                    checkCooldown(ref warState, ClanWarState.protected_born, ref curentCooldown, warBornCoooldown);
                }
            }
        }

        private void checkCooldown(ref ClanWarState warState, ClanWarState warStateValue, ref Int64 cooldown, Int64 cooldownValue)
        {
            if (cooldownValue > cooldown 
                && Utils.unixTimeStampToDateTime(cooldownValue) > _serverTime.now)
            {
                warState = warStateValue;
                cooldown = cooldownValue;
            }
        }
    }
}
