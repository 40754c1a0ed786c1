/*
 * Follows the player's clan war through player state and turns its changes into model events and
 * dispatcher events. clanWarChanges runs on "clan.wars" state updates and on the
 * "clan_war_get_state" event. It selects _warId, tracks data changes of a war in battle, and
 * broadcasts "clan_war_state_change". On each tracked change, battleChangedBefore snapshots both
 * sides. battleChangedAfter compares the attacker entries with that snapshot to raise match,
 * cancel, in-battle and battle-end events, then reports how many players are alive on each side.
 * Most getters read _currentClanWar, so they need a selected war, and the clan info getters need
 * getClanData to have loaded both clans.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.Server.Clan;
using Facebook.Unity;
using Game.Auxiliary;
using Server;

namespace Game.Clan.ClanWar
{
	public class ClanWarModelReg : Core.IServiceInitializer
    {
        public void registerServices(Core.IIoC ioc)
        {
            // Anything that resolves IClanWarModel receives this class.
            ioc.register<IClanWarModel, ClanWarModel>();
        }
    }

	public class ClanWarModel : ServerModel, IClanWarModel
    {
        public const string LogTag = "ClanWarModel";

        private IPlayerState _playerState;
        private Core.IEventDispatcher _eventDispatcher;
        
        private readonly LazyInjection<IClansLibrary> _clansLibrary = new LazyInjection<IClansLibrary>();

        private int _clanDataWaitCount = 0;

        private string _warId;
        /// <summary>
        /// These hold copies of the attacker and defender entries taken just before a tracked data
        /// change, so battleChangedAfter can compare old and new values.
        /// </summary>
        private Dictionary<string, GOClanWarUser> _prevAttackers = new Dictionary<string, GOClanWarUser>();
        private Dictionary<string, GOClanWarUser> _prevDefenders = new Dictionary<string, GOClanWarUser> ();

        /// <summary>
        /// Holds the ids of finished wars whose end has already been announced, so later state
        /// updates do not raise onClanWarEnd again for the same war while this instance lives.
        /// </summary>
        private List<string> _showedWarEnd = new List<string>();

        public event Action<string, string, string, bool> onPlayersMatches;
        public event Action<string, string, bool> onBattleEnd;
        public event Action<string, string, bool> onBattleCancel;
        public event Action onPlayerInBattle;
        public event Action<int, int> onPlayersChange;
        public event Action onClanDataReceived;
        public event Action onClanWarPrepare;
        public event Action<string> onClanWarEnd;

        /// <summary>
        /// Returns null when no war is selected, when there is no wars map, or when the selected id
        /// has left the map.
        /// </summary>
        private GOClanWar _currentClanWar {
            get
            {
                return String.IsNullOrEmpty(this._warId) || this._playerState.state.clan.wars == null|| !this._playerState.state.clan.wars.ContainsKey(this._warId) ? 
                    null : this._playerState.state.clan.wars[this._warId]; 
            }
        }

        public int additionalTime { get; set; }

        /// <summary>
        /// The result is seconds until ended_at, measured against server time corrected by
        /// serverOffset: with offset 0 and now 90 s before the end, it gives 90. It becomes
        /// negative once the end has passed.
        /// </summary>
        public int timeLeft
        {
            get
            {
                DateTime finish = DateTime.ParseExact(this._currentClanWar.ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Server.IServerTime serverTime = TheGame.ioc.getClass<Server.IServerTime>(false);
				return (int)(Common.Utils.dateTimeToUnixTimeStamp(finish) - serverTime.serverOffset - Common.Utils.dateTimeToUnixTimeStamp(serverTime.now));
            }
        }
        
        public string attackerClan
        {
            get { return _currentClanWar.attacker; }
        }
        
        public string defenderClan
        {
            get { return  _currentClanWar.defender; }
        }

        public int friendPlayersCount
        {
	        get
	        {
		        // Counts the entries with live == 1 on our side; isOurClanAttack decides whether
		        // our side is the attackers or the defenders.
		        return isOurClanAttack ? new List<GOClanWarUser>(_currentClanWar.data.attackers.users.Values)
			        .FindAll((user) => { return user.live == 1; }).Count
			        : new List<GOClanWarUser>(_currentClanWar.data.defenders.users.Values)
				        .FindAll((user) => { return user.live == 1; }).Count; 
	        }
        }

        public int foePlayersCount
        {
	        get
	        {
		        return isOurClanAttack ? new List<GOClanWarUser>(_currentClanWar.data.defenders.users.Values)
			        .FindAll((user) => { return user.live == 1; }).Count
			        : new List<GOClanWarUser>(_currentClanWar.data.attackers.users.Values)
				        .FindAll((user) => { return user.live == 1; }).Count; 
	        }
        }

        public bool isClanInWar
        {
	        get
	        {
		        // Both the battle and prepared statuses count as being in a war; only finish does
		        // not.
		        return this._currentClanWar != null && this._currentClanWar.status != ClanWarStatus.finish;
	        }
        }
        
        /// <summary>
        /// /Возвращает инфу о нашем клане
        /// </summary>
        public GOClanInfo friendClanInfo
        {
            get
            {
                // Our clan is the attacker when its id matches; otherwise it is the defender. The
                // indexer needs the clan already present in clan_users_info, and getClanData fills
                // it.
                return this._currentClanWar.attacker == this._playerState.state.clan.id ? 
                    _clansLibrary.instance.clans.clan_users_info[this._currentClanWar.attacker] :
                    _clansLibrary.instance.clans.clan_users_info[this._currentClanWar.defender];
            }
        }
        
        /// <summary>
        /// Возвращает инфу о чужом клане
        /// </summary>
        public GOClanInfo foeClanInfo
        {
            get
            {
                return this._currentClanWar.attacker == this._playerState.state.clan.id ? 
                    _clansLibrary.instance.clans.clan_users_info[this._currentClanWar.defender] :
                    _clansLibrary.instance.clans.clan_users_info[this._currentClanWar.attacker];
            }
        }

        public bool isOurClanAttack
        {
            get
            {
                return this._currentClanWar.attacker == this._playerState.state.clan.id;
            }
        }

        public ClanWarModel(ILog log, IServer server, IPlayerState playerState, Core.IEventDispatcher eventDispatcher) : base(log, server, true)
        {
            this._playerState = playerState;
            this._eventDispatcher = eventDispatcher;
            // Removing first avoids a second registration of this handler if it is already
            // present.
            this._eventDispatcher.removeEventListener("clan_war_get_state", this.updateCurrentWarState);
            this._eventDispatcher.addEventListener("clan_war_get_state", this.updateCurrentWarState);
        }

        /// <summary>
        /// The order follows the side's vector list, and each value is true for a live player. A
        /// clan that is neither side returns an empty map, and a duplicate id in the vector would
        /// make Add throw.
        /// </summary>
        public Dictionary<string, bool> getPlayers(string clanId)
        {
            Dictionary<string, bool> players = new Dictionary<string, bool>();

            if (this._currentClanWar.attacker == clanId)
            {
                for (int i = 0; i < _currentClanWar.data.attackers.vector.Count; i++)
                {
                    string playerId = this._currentClanWar.data.attackers.vector[i];
                    players.Add(playerId, this._currentClanWar.data.attackers.users[playerId].live == 1);
                }
                return players;
            }

            if (this._currentClanWar.defender == clanId)
            {
                for (int i = 0; i < _currentClanWar.data.defenders.vector.Count; i++)
                {
                    string playerId = this._currentClanWar.data.defenders.vector[i];
                    players.Add(playerId, this._currentClanWar.data.defenders.users[playerId].live == 1);
                }
                return players;
            }

            return new Dictionary<string, bool>();
        }

        /// <summary>
        /// Merges both sides into one map, and an id present on both sides would make Add throw.
        /// </summary>
        public Dictionary<string, GOClanWarUser> getPlayersData()
        {
	        Dictionary<string, GOClanWarUser> players = new Dictionary<string, GOClanWarUser>();

            foreach (var attackerInfo in this._currentClanWar.data.attackers.users)
            {
	            players.Add(attackerInfo.Key, attackerInfo.Value);
            }
            
            foreach (var defenderInfo in this._currentClanWar.data.defenders.users)
            {
                players.Add(defenderInfo.Key, defenderInfo.Value);
            }
            
            return players;
        }
        
        /// <summary>
        /// Replays every current pairing with the last argument false, unlike the change-driven
        /// calls, which pass true. An attacker entry qualifies when it is in battle, when it is the
        /// local player with a target, or when the local player is its target. A target of "0" is
        /// treated as no opponent. The arguments are, in order, our side's player, the foe, and
        /// whoever has is_attacker == 1.
        /// </summary>
        public void updateBattles()
        {
            foreach (KeyValuePair<string, GOClanWarUser> user in _currentClanWar.data.attackers.users)
            {
                if ((user.Value.on_battle == 1 || (user.Key == this._playerState.id && user.Value.target != "0") ||
                    user.Value.target == this._playerState.id))
                {
                    this.onPlayersMatches?.Invoke(
                        isOurClanAttack ? user.Key : user.Value.target,
                        isOurClanAttack ? user.Value.target : user.Key,
                        user.Value.is_attacker == 1 ? user.Key : user.Value.target,
                        false
                    );
                }
            }
        }

        /// <summary>
        /// Requests only the clans that are not cached. When none are missing, the callback runs
        /// directly, so onClanDataReceived fires in both cases.
        /// </summary>
        public void getClanData()
        {
            List<string> clansToRequest = new List<string>();
            if (!_clansLibrary.instance.clans.clan_users_info.ContainsKey(this._currentClanWar.attacker))
                clansToRequest.Add(this._currentClanWar.attacker);
            if (!_clansLibrary.instance.clans.clan_users_info.ContainsKey(this._currentClanWar.defender))
                clansToRequest.Add(this._currentClanWar.defender);
            
            if(clansToRequest.Any())
                _clansLibrary.instance.getClans(this.clanDataReceived, clansToRequest.ToArray());
            else
                this.clanDataReceived();
        }
        
        private void clanDataReceived()
        {
            onClanDataReceived?.Invoke();
        }

        private void battleChangedBefore(string path, Dictionary<string, object> message)
        {
            if (this._currentClanWar == null)
                return;

            // Each entry is copied field by field into a new GOClanWarUser, so the snapshot keeps
            // the values from before the change.
            this._prevAttackers = new Dictionary<string, GOClanWarUser>();
            foreach (var attacker in this._currentClanWar.data.attackers.users)
            {
                this._prevAttackers.Add(attacker.Key, new GOClanWarUser
                {
                    battles = attacker.Value.battles, is_attacker = attacker.Value.is_attacker,
                    live = attacker.Value.live, on_battle = attacker.Value.on_battle,
                    rank = attacker.Value.rank, target = attacker.Value.target, victory = attacker.Value.victory
                });
            }

            this._prevDefenders = new Dictionary<string, GOClanWarUser>();
            foreach (var defender in this._currentClanWar.data.defenders.users)
            {
                this._prevDefenders.Add(defender.Key, new GOClanWarUser
                {
                    battles = defender.Value.battles, is_attacker = defender.Value.is_attacker,
                    live = defender.Value.live, on_battle = defender.Value.on_battle,
                    rank = defender.Value.rank, target = defender.Value.target, victory = defender.Value.victory
                });
            }
        }

        /// <summary>
        /// Only attacker entries are compared, since each one names its defender target; attackers
        /// that were not in the snapshot are skipped.
        /// </summary>
        private void battleChangedAfter(string path, Dictionary<string, object> message)
        {
            if (this._prevAttackers == null || this._currentClanWar == null || this._currentClanWar.data.attackers == null)
                return;

            foreach (var attacker in this._currentClanWar.data.attackers.users)
            {
                if (!this._prevAttackers.ContainsKey(attacker.Key))
                    continue;

                // This branch handles changes that involve the local player, either as the
                // attacker or as the target.
                if (attacker.Key == this._playerState.id || attacker.Value.target == this._playerState.id)
                {
                    // A new pairing means the attacker is not in battle and its target changed
                    // from "0" to a player.
                    if (attacker.Value.on_battle == 0 && attacker.Value.target != "0" &&
                        this._prevAttackers[attacker.Key].target == "0")
                    {
                        this.onPlayersMatches?.Invoke(
                            isOurClanAttack ? attacker.Key : attacker.Value.target,
                            isOurClanAttack ? attacker.Value.target : attacker.Key,
                            attacker.Value.is_attacker == 1 ? attacker.Key : attacker.Value.target,
                            true
                        );
                    }
                    else if (this._prevAttackers[attacker.Key].on_battle == 0 && attacker.Value.on_battle == 0 &&
                             this._prevAttackers[attacker.Key].target != "0" && attacker.Value.target == "0")
                    {
                        // The target was cleared before any battle started; a cancel is announced
                        // only when both players are still alive. For example, A had target D and
                        // now has "0" while both have live == 1, which gives onBattleCancel with A
                        // first if A was the attacker.
                        if (attacker.Value.live == 1 && this._currentClanWar.data.defenders.users[this._prevAttackers[attacker.Key].target].live == 1)
                            this.onBattleCancel?.Invoke(
                                this._prevAttackers[attacker.Key].is_attacker == 1 ? attacker.Key : this._prevAttackers[attacker.Key].target,
                                this._prevAttackers[attacker.Key].is_attacker == 1 ? this._prevAttackers[attacker.Key].target : attacker.Key,
                                true
                            );
                    }
                    else if (attacker.Value.on_battle != this._prevAttackers[attacker.Key].on_battle)
                    {
                        // When on_battle changes to 1, the local player is in battle; when it
                        // changes to 0, the battle ended and the survivor goes first. For example,
                        // if attacker A now has live == 0 against D, the call is onBattleEnd(D, A,
                        // true).
                        if (attacker.Value.on_battle == 1)
                            this.onPlayerInBattle?.Invoke();
                        else
                            this.onBattleEnd?.Invoke(
                                attacker.Value.live == 1 ? attacker.Key : this._prevAttackers[attacker.Key].target,
                                attacker.Value.live == 1 ? this._prevAttackers[attacker.Key].target : attacker.Key,
                                true
                            );
                    }

                }
                else
                {
                    // For other players' pairings, a battle that starts is announced as a match,
                    // not as onPlayerInBattle.
                    if (attacker.Value.on_battle != this._prevAttackers[attacker.Key].on_battle)
                    {
                        if (attacker.Value.on_battle == 1)
                            this.onPlayersMatches?.Invoke(
                                isOurClanAttack ? attacker.Key : attacker.Value.target,
                                isOurClanAttack ? attacker.Value.target : attacker.Key,
                                attacker.Value.is_attacker == 1 ?  attacker.Key : attacker.Value.target,
                                true
                            );
                        else
                            this.onBattleEnd?.Invoke(
                                attacker.Value.live == 1 ? attacker.Key : this._prevAttackers[attacker.Key].target,
                                attacker.Value.live == 1 ? this._prevAttackers[attacker.Key].target : attacker.Key,
                                true
                            );
                    }

                    // This cancel check runs regardless of the on_battle change above and uses the
                    // same rule as the local-player branch.
                    if (this._prevAttackers[attacker.Key].on_battle == 0 && attacker.Value.on_battle == 0 &&
                        this._prevAttackers[attacker.Key].target != "0" && attacker.Value.target == "0" &&
                        attacker.Value.live == 1 && this._currentClanWar.data.defenders.users[this._prevAttackers[attacker.Key].target].live == 1)
                        this.onBattleCancel?.Invoke(
                            this._prevAttackers[attacker.Key].is_attacker == 1 ? attacker.Key : this._prevAttackers[attacker.Key].target,
                            this._prevAttackers[attacker.Key].is_attacker == 1 ? this._prevAttackers[attacker.Key].target : attacker.Key,
                            true
                        );
                }
            }

            // Live counts are reported once per change, after all attackers have been processed.
            this.onPlayersChange?.Invoke(friendPlayersCount, foePlayersCount);
        }

        /// <summary>
        /// Membership is checked through each side's vector, and the users map supplies the live
        /// flag.
        /// </summary>
        public bool isCustomPlayerLive(string playerId)
        {
            if (this._currentClanWar.data.attackers.vector.Contains(playerId))
                return this._currentClanWar.data.attackers.users[playerId].live == 1;
            if (this._currentClanWar.data.defenders.vector.Contains(playerId))
                return this._currentClanWar.data.defenders.users[playerId].live == 1;
            return false;
        }
        
        /// <summary>
        /// The dispatcher argument is ignored, and clanWarChanges does not read its payload either.
        /// </summary>
        private void updateCurrentWarState(object a)
        {
            this.clanWarChanges(null);
        }

        [UserStateHandler("clan.wars")]
		public void clanWarChanges(Dictionary<string, object> serverEvent)
		{
			//возбуждаем ивент
			bool isInWar = false;
			bool isBattle = false;
			bool isAttacker = false;
			int cancelTimeLeft = 0;
			int warSummaryTime = 0;
			string enemyClan = string.Empty;
			// The id is cleared first, so it stays empty unless some war in the map matches a
			// status below.
			this._warId = string.Empty;
                
			if (this._playerState.state.clan.wars == null)
			{
				// With no wars map, listeners receive a one-element array instead of the
				// six-element array sent at the end.
				this._eventDispatcher.executeEvent("clan_war_state_change", new object[] { isInWar });
				return;
			}

			IServerTime serverTime = TheGame.ioc.getClass<IServerTime>(false);
            foreach (var pair in this._playerState.state.clan.wars)
			{
				// When several wars match, the last one enumerated sets _warId and the flags.
				if (pair.Value.status == ClanWarStatus.battle)
				{
					this._warId = pair.Key;
					// Cancelling before tracking keeps repeated updates from registering the same
					// callbacks twice.
					this.stateChangeTrackCancel($"clan.wars.{this._warId}.data", this.battleChangedBefore, this.battleChangedAfter);
					this.stateChangeTrack($"clan.wars.{this._warId}.data", this.battleChangedBefore, this.battleChangedAfter);
					isInWar = true;
					isBattle = true;
					isAttacker = pair.Value.attacker == this._playerState.state.clan.id;
					DateTime end = DateTime.ParseExact(pair.Value.ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					DateTime start = DateTime.ParseExact(pair.Value.started_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					// warSummaryTime is the war's full length in seconds, and cancelTimeLeft uses
					// the same remaining-time formula as timeLeft.
					warSummaryTime = (int) (end - start).TotalSeconds;
                    cancelTimeLeft =
						(int)(Common.Utils.dateTimeToUnixTimeStamp(end) - serverTime.serverOffset - Common.Utils.dateTimeToUnixTimeStamp(serverTime.now));
				}

				if (pair.Value.status == ClanWarStatus.prepared)
				{
					this._warId = pair.Key;
					isInWar = true;
					isBattle = false;
					isAttacker = pair.Value.attacker == this._playerState.state.clan.id;
					DateTime end = DateTime.ParseExact(pair.Value.ended_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					DateTime start = DateTime.ParseExact(pair.Value.started_at, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					warSummaryTime = (int) (end - start).TotalSeconds;
					cancelTimeLeft = (int) (Common.Utils.dateTimeToUnixTimeStamp(end) - serverTime.serverOffset -
                                            Common.Utils.dateTimeToUnixTimeStamp(serverTime.now));
					// enemyClan is set only for a prepared war, so the clan fetch after the loop
					// happens only in that case.
					enemyClan = isAttacker ? pair.Value.defender : pair.Value.attacker;
					this.onClanWarPrepare?.Invoke();
					this._eventDispatcher.executeEvent("clan_war_prepare", null);
				}

				if (pair.Value.status == ClanWarStatus.finish)
				{
					// A finished war that was already announced becomes the selected war only when
					// no other war has been chosen yet in this pass.
					if (this._showedWarEnd.Contains(pair.Key))
					{
						if (string.IsNullOrEmpty(this._warId))
						{
							this._warId = pair.Key;
						}
						continue;
					}
					
					this._warId = pair.Key;
					// A battle or prepared war enumerated later in the same loop sets these flags
					// back to true.
					isInWar = false;
					isBattle = false;
					this.onClanWarEnd?.Invoke(pair.Key);
					this._eventDispatcher.executeEvent("clan_war_end", null);
					this._showedWarEnd.Add(pair.Key);
				}
			}

			if (!String.IsNullOrEmpty(enemyClan))
			{
				if (!_clansLibrary.instance.clans.clan_users_info.ContainsKey(enemyClan))
					_clansLibrary.instance.getClans(() => { }, new[] { enemyClan });
			}

			// The array order is isInWar, isBattle, cancelTimeLeft, warSummaryTime, isAttacker,
			// enemyClan.
			this._eventDispatcher.executeEvent("clan_war_state_change", new object[] { isInWar, isBattle, cancelTimeLeft,  warSummaryTime, isAttacker, enemyClan });
		}

		public enum ClanWarSide
		{
			allies,
			enemies
		}
	}
}
