/*
 * Shared constants and static helpers. They cover player level from experience, a three-key hero
 * sort comparison, tournament status lookup, removal of ":" from strings, and a check on Unity
 * material names. The level helpers read PlayerExperienceSettings from the IGameSettingsServer
 * fetched through TheGame.ioc.
 */
using System;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Data.Settings;
using UnityEngine;

namespace Data.GameObjects
{
	public static class GOUtils
	{
		public const string ServiceChar = ":";

		public const int maximumGrade = 4;

		public const int maxTeamHeroesCount = 3;

		public static int calculatePlayerLevel(long exp, int maxLevel)
		{
			int result;
			long currentLvlExp, nextLvlExp;
			calculatePlayerLevel(exp, maxLevel, out result, out currentLvlExp, out nextLvlExp);
			return result;
		}

		/// <summary>
		/// Starts at level 1 with the level-2 threshold, taken from override "2" or else from base.
		/// It then climbs while the next threshold is within exp and level is below maxLevel. For
		/// example, with base 100, step 10 and no overrides, the thresholds are 100, 220 and 370,
		/// so exp 250 gives level 3 with currentLvlExp 220 and nextLvlExp 370. A maxLevel of 1 or
		/// less always yields 1.
		/// </summary>
		public static void calculatePlayerLevel(long exp, int maxLevel, out int level, out long currentLvlExp, out long nextLvlExp)
		{
			PlayerExperienceSettings userExp = (TheGame.ioc.getClass(typeof(IGameSettingsServer), false) as IGameSettingsServer).settings.user_exp;
			level = 1;
			currentLvlExp = 0;
			if (!userExp.@override.TryGetValue("2", out nextLvlExp))
			{
				nextLvlExp = userExp.@base;
			}
			while (nextLvlExp <= exp && level < maxLevel)
			{
				++level;
				currentLvlExp = nextLvlExp;
				nextLvlExp = GOUtils.expForPlayerLevel(userExp, level + 1);
			}
		}

		public static long expForPlayerLevel(PlayerExperienceSettings user_exp, int level)
		{
			if (user_exp.@override.ContainsKey(level.ToString()))
			{
				return user_exp.@override[level.ToString()];
			}
			// For level 2 the term is (8-14)/6+1 = 0, so the threshold is just base, matching the
			// starting value above. Level 3 gives 2 and level 4 gives 7. The cast to long
			// truncates toward zero.
			double formula_magic_number = (Math.Pow(level, 3) - 7 * level) / 6 + 1;
			return user_exp.@base * (level - 1) + user_exp.step * (long)formula_magic_number;
		}

		/// <summary>
		/// Sorts by rarity, then faction, then ident, moving to the next key only on a tie. The
		/// ident step uses string.CompareTo, which is culture-sensitive.
		/// </summary>
		public static int compareRarityFactionIdent(GOHeroRarity firstRarity, GOHeroRarity secondRarity, GOHeroFaction firstFaction, GOHeroFaction secondFaction, string firstIdent, string secondIdent)
		{
			int result = firstRarity.CompareTo(secondRarity);
			if (result == 0)
			{
				result = firstFaction.CompareTo(secondFaction);
			}
			if (result == 0)
			{
				result = firstIdent.CompareTo(secondIdent);
			}
			return result;
		}

		/// <summary>
		/// Checks the maps in the order rewards, active, available, so an id in several maps
		/// reports Finished over Active over Available. Null entries are skipped, and null data or
		/// an unknown id gives Disabled.
		/// </summary>
		public static TournamentStatus statused(this GOTournaments data, string id)
		{
			if (data != null)
			{
				if (data.rewards != null && data.rewards.ContainsKey(id) && data.rewards[id] != null)
				{
					return TournamentStatus.Finished;
				}
				if (data.active != null && data.active.ContainsKey(id) && data.active[id] != null)
				{
					return TournamentStatus.Active;
				}
				if (data.available != null && data.available.ContainsKey(id) && data.available[id] != null)
				{
					return TournamentStatus.Available;
				}
			}
			return TournamentStatus.Disabled;
		}

		public static TournamentStatus statused(this GOTournamentAvalible data)
		{
			return (TournamentStatus)data.status;
		}

		public static bool tournamentActive(this GOTournaments tournaments, string id)
		{
			return tournaments.statused(id) == TournamentStatus.Active;
		}

		public static string clearServiceChars(this string target)
		{
			// Removes every occurrence of ServiceChar, not only the first.
			return target.Replace(GOUtils.ServiceChar, string.Empty);
		}

		/// <summary>
		/// True when the name contains the "(Clone)" or "(Instance)" marker that Unity adds to
		/// copied objects and per-renderer material instances. A null material gives false.
		/// </summary>
		public static bool checkMaterialIsCloneOrInstance(Material mat)
		{
			if(mat != null && (mat.name.Contains("(Clone)") || mat.name.Contains("(Instance)"))) {
				return true;
			}
			return false;
		}
	}
}
