/*
 * Declares clan enums for events, leagues, logs, member ranks, clan types, wars, cooldowns,
 * invites, join results and requests.
 */
using Data.GameObjects.Chat;

namespace Data.GameObjects.Clan
{
	#region Enums

	public enum ClanEventStatus
	{
		open,
		cooldown
	}

	public enum ClanLeagueState
	{
		promotion,
		stay,
		demotion
	}

	public enum ClanLogType
	{
		/// <summary>
		/// The @ prefix lets the C# keyword event serve as a member name.
		/// </summary>
		@event,
		boss,
		join,
		leave,
		kick,
		promote,
		reduce,
		war_finish,
		war_start,
		salary,
		season_finish,
		event_finish
	}

	/// <summary>
	/// Explicit values order the ranks numerically: leader 100, first assistant 75, officer 50,
	/// member 0, none -1. Comparing values therefore puts the leader above the officer.
	/// </summary>
	public enum ClanMemberRank
	{
		clan_leader = 100,
		clan_first_assistant = 75,
		clan_officer = 50,
		clan_member = 0,
		none = -1
	}

	/// <summary>
	/// Uses the same names and values as Data.Server.Clan.ClanType but is a distinct type, so
	/// converting between the two needs a cast through int.
	/// </summary>
	public enum ClanType
	{
		tpublic = 0,
		tprivate = 1
	}

	public enum ClanWarBattleState
	{
		search,
		found,
		battle,
		prepared,
		end
	}

	public enum ClanWarSide
	{
		attackers,
		defenders
	}

	public enum ClanWarState
	{
		player_clan,
		not_available,
		available,
		available_in_war,
		available_in_cooldown,
		available_not_leader,
		clan_in_war,
		clan_is_weak,
		clan_is_stronger,
		protected_defend,
		protected_born
	}

	public enum ClanWarStatus
	{
		prepared,
		battle,
		finish,
		search
	}

	public enum ClanWarType
	{
		ship
	}

	public enum CooldownType
	{
		clan_hero_exp
	}

	public enum InviteReason
	{
		canInvite,
		clanFull,
		alreadyInvited,
		none,
		youngUser,
		clanInWar
	}

	public enum JoinReason
	{
		canjoin,
		onclan,
		cooldown,
		ratingfailed,
		powerfailed,
		ratingpowerfailed,
		reject,
		clanInWar,
		not_pass_ladder,
		request_exists
	}

	/// <summary>
	/// Members are declared out of value order; the explicit values run open 0, candidate 1, apply
	/// 2, reject 3, fail 4, expired 5, removed 6.
	/// </summary>
	public enum RequestStatus
	{
		apply = 2,
		open = 0,
		reject = 3,
		candidate = 1,
		fail = 4,
		expired = 5,
		removed = 6
	}

	public enum RequestType
	{
		clan_hero_exp,
		clan_join
	}

	#endregion
}
