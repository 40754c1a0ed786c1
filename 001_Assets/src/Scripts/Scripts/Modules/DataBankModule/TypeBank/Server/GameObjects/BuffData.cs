/*
 * Holds string keys for buff and debuff effects as constants under AbilityName.
 */
namespace Data.GameObjects
{
	#region Names

	/// <summary>
	/// Имена эфектов баффов/дебаффов. В том числе и временных
	/// </summary>
	public static class AbilityName
	{
		public const string FactionDamageBonus = "faction_damage_bonus";

		public const string InitiativeBuff = "initiative_buff";

		public const string InitiativeDebuff = "initiative_debuff";

		/// <summary>
		/// The constant name and value differ: DodgeAura holds "block_aura", so search by value
		/// when matching data.
		/// </summary>
		public const string DodgeAura = "block_aura";

		/// <summary>
		/// Likewise, AntiDodgeAura holds "antiblock_aura".
		/// </summary>
		public const string AntiDodgeAura = "antiblock_aura";

		/// <summary>
		/// CritConstant holds "faction_crit", not a key named after the constant.
		/// </summary>
		public const string CritConstant = "faction_crit";

		public const string CritAura = "crit_aura";

		public const string BonusCritDamage = "bonus_crit_damage";

		public const string FreeAttackAOE = "aoe_free_attack";

		public const string Berserk = "berserk";

		public const string InitialRage = "init_rage";
	}

	#endregion
}
