/*
 * Gathers the clan lookups used by the GUI. ClanHelper, registered through ClanHelperReg, turns
 * country codes and emblem, background and colour ids into sprites and colours. It does this by
 * matching ids against lists held by the clan model and loading assets from fixed resource
 * folders. ClanGOHelper is a static facade that resolves the player state, user library, server
 * time and league model from TheGame.ioc on each call. From these it derives clan membership, rank
 * counts, limits, online counts, war status and the next stash time, and its nested PlayerRights
 * maps the player's own rank to the actions that rank may take.
 */
using Common;
using Core;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using GameGUI;
using GameGUI.Windows.Clan;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClanHelperReg : IServiceInitializer{
	#region IServiceInitializer implementation

	public void registerServices(IIoC ioc) {
		ioc.register<IClanHelper, ClanHelper>();
	}
	#endregion
}

public interface IClanHelper {
	Sprite getFlagSprite(string countryCode);
	Sprite getEmblemSprite(string imgId);
	Sprite getBackgroundSprite(string imgId);
	Color getColor(string colorId);
}

public class ClanHelper : IClanHelper {
	private const string ClanFlagsPath      = "Sprites/Flags";
	private const string ClanBackPath       = "GUI/Sprites/Clan/Backgrounds";
	private const string ClanEmblemPath     = "GUI/Sprites/Clan/Emblems";


	private Platform.IResourceManager _resourceManager;
	/// <summary>
	/// The clan model is read through instance at lookup time rather than taken in the constructor.
	/// </summary>
	private LazyInjection<IClanModel> _clanModel = new LazyInjection<IClanModel>();

	public ClanHelper(Platform.IResourceManager resourceManager) {
		_resourceManager = resourceManager;
	}

	/// <summary>
	/// The country code is used directly as the asset name, so "US" loads Sprites/Flags/US.
	/// </summary>
	public Sprite getFlagSprite(string countryCode) {
		return _resourceManager.getResource<Sprite>( string.Format("{0}/{1}", ClanFlagsPath, countryCode) );
	}

	public Sprite getEmblemSprite(string imgId) {
		// The id is mapped to an image name through the first emblem with a matching id, and the
		// sprite is loaded from the emblem folder under that name.
		var img = _clanModel.instance.clanEmblems.Find(emblem => emblem.id == imgId).image_name;
		return _resourceManager.getResource<Sprite>(string.Format("{0}/{1}", ClanEmblemPath, img));
	}

	public Sprite getBackgroundSprite(string imgId) {
		// Same lookup as for emblems, run against clanBackgrounds and the background folder.
		var img = _clanModel.instance.clanBackgrounds.Find(back => back.id == imgId).image_name;
		return _resourceManager.getResource<Sprite>(string.Format("{0}/{1}", ClanBackPath, img));
	}

	public Color getColor(string colorId) {
		// The colour entry stores a hex string, which hexToColor turns into a Unity Color.
		return _clanModel.instance.clanImgColours.Find(color => color.id == colorId).colorHex.hexToColor();
	}
}

public static class ClanGOHelper {
    private const int MaxNameLength = 5;
    private const int FirstAssistantLimit = 1;
    private static readonly string LogTag = "ClanGOHelper";

    private static ClanSettings _clanSettings;
    public static ClanSettings.ClanData playerClanData {
        get {
            // Created once on first read, with its dependencies injected from TheGame.ioc, then
            // kept in this static field so later reads return the same ClanSettings.
            if (_clanSettings == null) {
                _clanSettings = Core.IoCUtility.instantiateWithDependencies<ClanSettings>(TheGame.ioc);
            }

            return _clanSettings.clanData;
        }
    }

    public static bool isPlayerInClan {
        get {
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
            // A null or empty clan id means no clan; the membership-dependent helpers below check
            // this first.
            return !string.IsNullOrEmpty(_playerState.state.clan.id);
        }
    }

    public static bool isPlayerInClanById(string clanId) {
        // The guard makes an empty clanId return false instead of matching the empty clan id of a
        // player without a clan.
        if (isPlayerInClan)
        {
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
            return _playerState.state.clan.id == clanId;
        }
        return false;
    }

    public static string playerClanName {
        get {
            if (isPlayerInClan)
            {
                var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
                return _playerState.state.clan.info.name;
            }
            return string.Empty;
        }
    }

    public static bool isPlayerClanOfficerLimit {
        get {
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();

            if (isPlayerInClan) {
                // True once officers reach the configured limit. For example, with officiers_limit
                // 3, three officers give 3 <= 3, which is true, while two give false.
                return playerClanData.settings.officiers_limit <= _playerState.state.clan.members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_officer).Count();
            } else {
                return false;
            }
        }
    }

    public static bool isPlayerClanFirstAssistantLimit {
        get
        {
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
            if (isPlayerInClan)
            {
                // FirstAssistantLimit is 1, so a single first assistant already makes this true.
                return FirstAssistantLimit <= _playerState.state.clan.members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_first_assistant).Count();
            }
            else
            {
                return false;
            }
        }
    }

    public static Dictionary<Data.GameObjects.Clan.ClanMemberRank, int> playerClanCount {
        get {
            var counts = new Dictionary<Data.GameObjects.Clan.ClanMemberRank, int>();
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();

            // Outside a clan the dictionary comes back empty, so it cannot be indexed by rank
            // unchecked. Inside a clan the four ranks are always present, even with a count of
            // zero.
            if (isPlayerInClan) {
                var members = _playerState.state.clan.members;
                counts.Add(Data.GameObjects.Clan.ClanMemberRank.clan_leader, members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_leader).Count());
                counts.Add(Data.GameObjects.Clan.ClanMemberRank.clan_first_assistant, members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_first_assistant).Count());
                counts.Add(Data.GameObjects.Clan.ClanMemberRank.clan_officer, members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_officer).Count());
                counts.Add(Data.GameObjects.Clan.ClanMemberRank.clan_member, members.Where(x => x.Value.rank == Data.GameObjects.Clan.ClanMemberRank.clan_member).Count());
            }

            return counts;
        }
    }

    public static int onlineUsersCount {
        get {
            int count = 0;
            if (isPlayerInClan) {
                var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
                var _userLibrary = TheGame.ioc.getClass<IUsersLibrary>();
                // Only users already in the user library with non-null info and online status are
                // considered; clan members absent from the library do not count.
                var list = _userLibrary.users.users_info.Where(x => x.Value != null && 
                    _userLibrary.getUserOnlineStatus(x.Key) ==  Data.GameObjects.ProfileStatus.online).ToList();
                foreach (var user in list) {
                    // Each online user counts once if the clan members dictionary has their id as
                    // a key.
                    if (_playerState.state.clan.members.ContainsKey(user.Key)) {
                        count++;
                    }
                }
            }
            return count;
        }
    }

    public static bool isClanInWar {
        get {
            var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
            var clan = _playerState.state.clan;

            // A clan with any war in search or battle status counts as at war. Any other status, a
            // null clan or null wars gives false.
            if (clan != null && clan.wars != null) {
                foreach (var clanWar in clan.wars) {
                    if (clanWar.Value.status == Data.GameObjects.Clan.ClanWarStatus.search || clanWar.Value.status == Data.GameObjects.Clan.ClanWarStatus.battle) {
                        return true;
                    }
                }
            }
            return false;
        }
    }


    public static Data.GameObjects.Clan.ClanMemberRank getUserClanRole(string clanId) {
        var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
        // Returns the player's own rank only when clanId is the player's clan and the player is
        // listed among its members; otherwise none.
        if (_playerState.state.clan.id == clanId && 
            _playerState.state.clan.members.ContainsKey(_playerState.id)) {
            return _playerState.state.clan.members[_playerState.id].rank;
        }
        return Data.GameObjects.Clan.ClanMemberRank.none;
    }

	public static Data.GameObjects.Clan.ClanMemberRank getRankMyClanMember(string userId) {
		var _playerState = TheGame.ioc.getClass<Game.IPlayerState>();
		var clan = _playerState.state.clan;
		// Unlike getUserClanRole, this looks up any user's rank within the player's current clan.
		// It returns none for users outside that clan or when the player has no clan.
		if (clan != null && !string.IsNullOrEmpty(clan.id)) {
			var clanMembers = _playerState.state.clan.members;
			if (clanMembers != null && clanMembers.ContainsKey(userId)) {
				return clanMembers[userId].rank;
			}
		}
		return Data.GameObjects.Clan.ClanMemberRank.none;
	}


    public static int getOnlineUsersCountByMembers(List<string> members) {
        int count = 0;
        var _userLibrary = TheGame.ioc.getClass<IUsersLibrary>();
        // Uses the same online filter as onlineUsersCount, but membership is checked against the
        // given list, so each check is linear in the list size.
        var list = _userLibrary.users.users_info.Where(x => x.Value != null &&
            _userLibrary.getUserOnlineStatus(x.Key) == Data.GameObjects.ProfileStatus.online).ToList();
        foreach (var user in list) {
            if (members.Contains(user.Key))
            {
                count++;
            }
        }

        return count;
    }

    public static DateTime getCurrentStashTime() {
        var _serverTime = TheGame.ioc.getClass<Server.IServerTime>();
        // Server-adjusted now: the current time goes through a unix timestamp so serverOffset can
        // be added before converting back.
        DateTime diff = Utils.unixTimeStampToDateTime(Utils.dateTimeToUnixTimeStamp(_serverTime.now) + _serverTime.serverOffset);
        return getCurrentStashByTime(diff);
    }

    public static DateTime getCurrentStashByTime(DateTime now) {
        var list = new List<DateTime>();
        // Each configured stash time is parsed relative to now and kept only if it lies strictly
        // in the future.
        for (int i = 0; i < playerClanData.stash.time.Count; i++) {
            string time = playerClanData.stash.time[i];
            var dtime = Utils.unixTimeStampToDateTime(DateTimeHelper.parse(time, now));
            double sec = (dtime - now).TotalSeconds;
            if (sec > 0) {
                list.Add(dtime);
            }
        }
        // Sorting puts the soonest future time first. For example, with now at 10:00, parsed times
        // of 08:00 and 20:00 drop 08:00 for its negative seconds and return 20:00.
        list.Sort();
        var date = list.FirstOrDefault();
        // An empty list makes FirstOrDefault return DateTime.MinValue, which is treated as no
        // stash time: a warning is logged and the result falls back to three days after now.
        if (date == DateTime.MinValue) {
            TheGame.ioc.getClass<ILog>().Log(LogLevels.Warning, LogTag, "Can't find time in Stash!!!");
            return now.AddDays(3);
        }
        return date;
    }

    public static long getCurrentStashTimer() {
        var _serverTime = TheGame.ioc.getClass<Server.IServerTime>();
        DateTime diff = Utils.unixTimeStampToDateTime(Utils.dateTimeToUnixTimeStamp(_serverTime.now) + _serverTime.serverOffset);
        // Seconds until the next stash time, truncated toward zero by the cast to long.
        double sec = (getCurrentStashTime() - diff).TotalSeconds;
        return (long)sec;
    }

    /// <summary>
    /// Query legue ribbon info
    /// </summary>
    public static Data.GameObjects.League.LeagueRibbonInfo getMyLeagueInfo() {
        var leagueModel = TheGame.ioc.getClass<ILeagueModel>();
        return getLeagueInfo(leagueModel.myLeague);
    }

    public static Data.GameObjects.League.LeagueRibbonInfo getLeagueInfo(string league) {
        var leagueModel = TheGame.ioc.getClass<ILeagueModel>();
        // League order is computed on demand the first time it is needed; if it is still null
        // afterwards, the method returns null.
        if (leagueModel.leagueOrder == null) {
            leagueModel.calculateLeagueOrder();
        }
        // Returns the first league whose id matches, or null when none matches.
        if (leagueModel.leagueOrder != null && leagueModel.leagueOrder.Any(x => x.id == league)) {
            return leagueModel.leagueOrder.First(x => x.id == league);
        }
        return null;
    }

    public static string getTagClanName(string name) {
        string resName = string.Empty;
        string cutName = string.Empty;
        // Names of up to MaxNameLength (5) characters are kept whole and longer ones are cut with
        // an ellipsis, so "Wolves" becomes "[Wolve...]" and "Wolf" becomes "[Wolf]".
        if (name.Length <= MaxNameLength) {
            cutName = name;
        } else {
            cutName = name.Remove(MaxNameLength) + "...";
        }
        resName = string.Format("[{0}]", cutName);
        return resName;
    }


    /// <summary>
    /// The leader passes every right. First assistants share member management, boss, war, pinned
    /// messages, inviting and requests. Officers may only invite and apply requests.
    /// </summary>
    public static class PlayerRights {
        /// <summary>
        /// The player's rank is found by scanning members for the player's id. Outside a clan, or
        /// when not listed, it stays none, and none, like clan_member, passes no right below.
        /// </summary>
        private static ClanMemberRank getPlayerRank {
            get {
                var rank = ClanMemberRank.none;
                if (isPlayerInClan) {
                    var playerState = TheGame.ioc.getClass<IPlayerState>();
                    foreach (var member in playerState.state.clan.members) {
                        if (member.Key == playerState.id) {
                            rank = member.Value.rank;
                            break;
                        }
                    }
                }

                return rank;
            }
        }

        public static bool canRemoveAllButTheLeader {
            get {
                var playerRank = getPlayerRank;
                return playerRank == ClanMemberRank.clan_leader || playerRank == ClanMemberRank.clan_first_assistant;
            }
        }

        public static bool canChangeClanSettings {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canChangeStash {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canPromoteToOfficer {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant;
            }
        }

        public static bool canPromoteToAssistant {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canPromoteToLeader {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canReduceToOfficer {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canReduceToMember {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant;
            }
        }

        public static bool canRemoveClan {
            get { return getPlayerRank == ClanMemberRank.clan_leader; }
        }

        public static bool canInviteToClan {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant || rank == ClanMemberRank.clan_officer;
            }
        }

        public static bool canApplyRequest {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant || rank == ClanMemberRank.clan_officer;
            }
        }

        public static bool canStartBoss {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant;
            }
        }

        public static bool canStartWar {
            get {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader || rank == ClanMemberRank.clan_first_assistant;
            }
        }

        public static bool canPinnedMessage {
            get
            {
                var rank = getPlayerRank;
                return rank == ClanMemberRank.clan_leader ||
                    rank == ClanMemberRank.clan_first_assistant;
            }
        }
    }
}
