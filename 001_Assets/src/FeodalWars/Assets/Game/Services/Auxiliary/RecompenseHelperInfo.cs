/*
 * Summarizes which kinds of value a reward holds, as a RecompenseInfo built by getInfo. A null
 * reward is reported as empty and no other flag is set. Every flag comes from nonzero amounts, so
 * zero-valued fields or dictionary entries count as absent.
 */
using System.Collections.Generic;

namespace Game.Auxiliary
{
	/// <summary>
	/// Что содержит награда (RecompenseInfo)
	/// </summary>
	public static class RecompenseHelperInfo
	{
		public static RecompenseInfo getInfo(this RecompenseHelper recompense)
		{
			var info = new RecompenseInfo();
			if (recompense == null)
			{
				info.isEmpty = true;
				return info;
			}

			// exp and clan_rating are kept out of hasCurrency, while clan_points counts both as
			// currency and as stash.
			info.hasCurrency = recompense.gold != 0 || recompense.premium != 0 || recompense.vip_points != 0
				|| recompense.battle_points != 0 || recompense.autobattle_points != 0
				|| recompense.clan_points != 0 || recompense.tech_points != 0;
			info.hasExperience = recompense.exp != 0;
			info.hasInventory = hasValues(recompense.inventory);
			info.hasHeroExperience = hasValues(recompense.hero_exp);
			info.hasLevelUp = hasValues(recompense.level_up) || hasValues(recompense.enhancement) || hasValues(recompense.gear_level);
			info.hasStash = recompense.clan_points != 0;
			info.hasRating = recompense.clan_rating != 0;
			info.hasClaimable = info.hasCurrency || info.hasExperience || info.hasInventory || info.hasHeroExperience || info.hasLevelUp;
			// A reward with only clan_rating is not claimable yet not empty; for example,
			// clan_rating 5 alone gives hasRating true and isEmpty false.
			info.isEmpty = !info.hasClaimable && !info.hasRating;

			foreach (Recompense type in System.Enum.GetValues(typeof(Recompense)))
			{
				Dictionary<string, int> items = recompense.itemsByType(type);
				if (items != null)
				{
					foreach (var pair in items)
					{
						info.hasMinus |= pair.Value < 0;
					}
				}
				else
				{
					info.hasMinus |= recompense.byType(type) < 0;
				}
			}
			return info;
		}

		private static bool hasValues(Dictionary<string, int> items)
		{
			if (items == null)
			{
				return false;
			}
			foreach (var pair in items)
			{
				if (pair.Value != 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
