/*
 * Extension helpers that answer game-logic questions from a GOPlayer. They cover whether the team
 * has an effective hero, whether the player can afford a cost, flag and storage lookups, and
 * whether a region is open. The affordability checks first subtract the IRecompenseAccruer's
 * totalPending from the player's wealth using minus, so amounts the accruer already holds count
 * against the balance. Some checks can also show a SimpleWarningWindow.
 */
using System;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.GameObjects.Tournament;
using Data.Settings;
using GameGUI.Windows;
using Game.Auxiliary;
using Server.Auxiliary;

namespace Data.GameObjects
{
	public static class GOPlayerExtension
	{
		/// <summary>
		/// Walks the team's ids in order, looks each up in by_id and stops at the first hero whose
		/// isEffective is true. An empty team gives false, and the NoHeroes warning is shown only
		/// when the result is false and notifyPlayer is set.
		/// </summary>
		public static bool hasEffectiveHeroes(this GOPlayer player, bool notifyPlayer = true)
		{
			bool resultIsEffective = false;
			var heroes = player.heroes.team;
			var heroesById = player.heroes.by_id;
			for(int i = 0; i < heroes.Count; i++) {
				var hero = heroesById[heroes[i]];
				if(hero.isEffective()) {
					resultIsEffective = true;
					break;
				}
			}
			if(!resultIsEffective && notifyPlayer)
			{
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoHeroes, null);
			}
			return resultIsEffective;
		}

		/// <summary>
		/// A null cost, or one whose info reports isEmpty, is always affordable. Otherwise all
		/// seven currencies must pass this rule: the balance must be at least the cost, or the
		/// balance must be negative and the cost zero. For example, gold of -5 against a gold cost
		/// of 0 passes, while gold of 4 against a cost of 5 fails.
		/// </summary>
		public static bool canPay(this GOPlayer player, RecompenseHelper recompense)
		{
			if(recompense == null || RecompenseHelperInfo.getInfo(recompense).isEmpty) {
				return true;
			}
			RecompenseHelper totalPending = (TheGame.ioc.getClass(typeof(IRecompenseAccruer), false) as IRecompenseAccruer).totalPending;
			PlayerWealth pendingWealth = player.wealth.minus(totalPending);
			if(pendingWealth == null) {
				return false;
			}
			var result = 	(pendingWealth.gold >= recompense.gold || (pendingWealth.gold < 0 && recompense.gold == 0))
					&& 	(pendingWealth.premium >= recompense.premium|| (pendingWealth.premium < 0 && recompense.premium == 0))
					&& 	(pendingWealth.vip_points >= recompense.vip_points || (pendingWealth.vip_points < 0 && recompense.vip_points == 0))
					&& 	(pendingWealth.clan_points >= recompense.clan_points || (pendingWealth.clan_points < 0 && recompense.clan_points == 0))
					&& 	(pendingWealth.tech_points >= recompense.tech_points || (pendingWealth.tech_points < 0 && recompense.tech_points == 0))
					&& 	(pendingWealth.battle_points >= recompense.battle_points || (pendingWealth.battle_points < 0 && recompense.battle_points == 0))
					&&  (pendingWealth.autobattle_points >= recompense.autobattle_points || (pendingWealth.autobattle_points < 0 && recompense.autobattle_points == 0))
					;
			return result;
		}

		/// <summary>
		/// The same per-currency rule, for a single pair of ints.
		/// </summary>
		private static bool canPay(int enableCount, int needCount)
		{
			return enableCount >= needCount || (enableCount < 0 && needCount == 0);
		}

        public static bool clanCanPay(this GOPlayer player, int clanStashValue)
        {
            return canPay(player.clan.stash.value, clanStashValue);
        }

        /// <summary>
        /// Checks only gold, premium, vip_points and tech_points, in that order. Each condition is
        /// the negation of canPay's rule. It stops at the first failure and shows only that
        /// currency's warning; for example, premium 2 against a cost of 5 shows NoPremium and skips
        /// the tech check. A null cost is affordable, but an empty one is not short-circuited.
        /// </summary>
        public static bool canPayWithNotify(this GOPlayer player, RecompenseHelper recompense)
		{
			if(recompense == null) {
				return true;
			}
			var totalPending = (TheGame.ioc.getClass(typeof(IRecompenseAccruer), false) as IRecompenseAccruer).totalPending;
			var wealth = player.wealth.minus(totalPending);
			if(wealth.gold < recompense.gold && (wealth.gold >= 0 || recompense.gold != 0)) {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoGold, null);
				return false;
			}
			if(wealth.premium < recompense.premium && (wealth.premium >= 0 || recompense.premium != 0)) {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoPremium, null);
				return false;
			}
			if(wealth.vip_points < recompense.vip_points && (wealth.vip_points >= 0 || recompense.vip_points != 0)) {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoVIP, null);
				return false;
			}
			if(wealth.tech_points < recompense.tech_points && (wealth.tech_points >= 0 || recompense.tech_points != 0)) {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoTechPoints, null);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The enum value's name is used as the flag key.
		/// </summary>
		public static bool getGlobalFlag(this GOPlayer player, Game.Quest.GlobalFlags flag)
		{
			var key = flag.ToString();
			return player.getGlobalFlag(key);
		}

		public static bool getGlobalFlag(this GOPlayer player, string key)
		{
			// The flag is true only when the key is present and its value unboxes to the int 1;
			// any other value or a missing key gives false.
			bool flag = 	player.flags.ContainsKey(key) && (int)player.flags[key] == 1;
			return flag;
		}
		
		/// <summary>
		/// Linear scan over the keys that returns at the first match. A null player or storage
		/// gives false.
		/// </summary>
		public static bool storageKeyExists(this GOPlayer player, Func<string, bool> keyPredicate)
		{
			if(player != null && player.storage != null) {
				foreach(var kvp in player.storage) {
					if(keyPredicate(kvp.Key)) {
						return true;
					}
				}
			}
			return false;
		}

		public static bool storageKeyExists(this GOPlayer player, string key)
		{
			if(player != null && player.storage != null) {
				return player.storage.ContainsKey(key);
			}
			return false;
		}

		/// <summary>
		/// Returns null when the key is missing or storage is absent, so callers get no
		/// KeyNotFoundException.
		/// </summary>
		public static string storageValue(this GOPlayer player, string key)
		{
			return player.storageKeyExists(key) ? player.storage[key] : null;
		}

		/// <summary>
		/// An empty id, null regions or a null opened map all mean the region is not open.
		/// </summary>
		public static bool regionOpened(this RegionStates regions, string regionId)
		{
			if(string.IsNullOrEmpty(regionId) || regions == null || regions.opened == null) {
				return false;
			}
			return regions.opened.ContainsKey(regionId);
		}

		/// <summary>
		/// Builds a new PlayerWealth and does not change the input. A null wealth returns a default
		/// PlayerWealth, and a null recompense is replaced by a default RecompenseHelper. The
		/// results can go negative: gold 100 minus 150 gives -50, which is why the checks above
		/// handle negative balances.
		/// </summary>
		public static PlayerWealth minus(this PlayerWealth wealth, RecompenseHelper recompense)
		{
			if(wealth == null) {
				return new PlayerWealth();
			}

			recompense = recompense ?? new RecompenseHelper();
			PlayerWealth result = new PlayerWealth();
			result.gold = wealth.gold - recompense.gold;
			result.premium = wealth.premium - recompense.premium;
			result.vip_points = wealth.vip_points - recompense.vip_points;
			result.clan_points = wealth.clan_points - recompense.clan_points;
			result.tech_points = wealth.tech_points - recompense.tech_points;
			result.battle_points = wealth.battle_points - recompense.battle_points;
		    result.autobattle_points = wealth.autobattle_points - recompense.autobattle_points;

            return result;
		}
	}
}
