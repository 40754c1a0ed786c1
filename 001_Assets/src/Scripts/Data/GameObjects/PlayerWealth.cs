/*
 * A player's currency amounts, with value equality over all seven fields and subtraction of a
 * reward that is not yet applied.
 */
using Game.Auxiliary;

namespace Data.GameObjects
{
	/// <summary>
	/// Валюты игрока (state.wealth)
	/// </summary>
	public class PlayerWealth
	{
		public int gold;
		public int premium;
		public int vip_points;
		public int battle_points;
		public int autobattle_points;
		public int clan_points;
		public int tech_points;

		/// <summary>
		/// Валюты без ещё не начисленной награды
		/// </summary>
		public PlayerWealth minus(RecompenseHelper pending)
		{
			// With nothing pending the result is a shallow copy, so callers always get a new
			// object, never this one.
			if (pending == null)
			{
				return (PlayerWealth)MemberwiseClone();
			}

			// Each field is subtracted separately with no clamping. For example, gold 100 minus a
			// pending 150 gives -50.
			return new PlayerWealth
			{
				gold = gold - pending.gold,
				premium = premium - pending.premium,
				vip_points = vip_points - pending.vip_points,
				battle_points = battle_points - pending.battle_points,
				autobattle_points = autobattle_points - pending.autobattle_points,
				clan_points = clan_points - pending.clan_points,
				tech_points = tech_points - pending.tech_points
			};
		}

		public override bool Equals(object obj)
		{
			var other = obj as PlayerWealth;
			return !ReferenceEquals(other, null)
				&& gold == other.gold
				&& premium == other.premium
				&& vip_points == other.vip_points
				&& battle_points == other.battle_points
				&& autobattle_points == other.autobattle_points
				&& clan_points == other.clan_points
				&& tech_points == other.tech_points;
		}

		public override int GetHashCode()
		{
			// Each field is shifted 4 more bits before the XOR. Equal wealth always gives an equal
			// hash, as Equals requires. For example, gold 1 and premium 1 give 1 ^ 16 = 17.
			return gold ^ (premium << 4) ^ (vip_points << 8) ^ (battle_points << 12) ^ (autobattle_points << 16) ^ (clan_points << 20) ^ (tech_points << 24);
		}

		public static bool operator ==(PlayerWealth left, PlayerWealth right)
		{
			// ReferenceEquals avoids calling this operator again. Two nulls are equal, and null
			// against an instance is not.
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(PlayerWealth left, PlayerWealth right)
		{
			return !(left == right);
		}
	}
}
