/*
 * Describes a hero kind: identity, prefabs, base parameters, a list of per-grade stat levels, and
 * abilities keyed by string. GOHeroTemplateParams.toGradeLevel turns the base hp, d, crit and
 * weight into a GOHeroTemplateGradeLevel, so the base values can be handled in the same shape as
 * an entry in levels. GOHeroTemplateAbility is the source that GOHeroAbility's constructor copies
 * from.
 */
using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	public class GOHeroTemplate
	{
		public string ident;

		public HeroType type;

		public GOHeroRarity rarity;

		public string weapon_prefab;

		public string model_prefab;

		public GOHeroTemplateParams parameters;

		public List<GOHeroTemplateGradeLevel> levels;

		/// <summary>
		/// Default portrait name, kept unless something overwrites it.
		/// </summary>
		public string small_portrait = "ava_missing_1";

		public GOHeroFaction faction = GOHeroFaction.undefined;

		public string tactic;

		public int gender;

		public string youtube_id = null;
	}
	
	public class GOHeroTemplateParams
	{
		public string model_prefab;

		public string weapon_prefab;
		
		public float hp;

		public float d;

		public int pr;

		public float crit;

		public double crit_k;
		
		public int stamina;

		public float weight;

		public int base_kill_exp;

		public int level2_exp;

		public Dictionary<string, GOHeroTemplateAbility> abilities;

		public double w_coef_hp;

		public double w_coef_d;

		public double w_coef_crit;

		public double w_coef_pr;

		public double w_coef_a;

		public double w_const;

		/// <summary>
		/// Builds a new object on each call. Its exp stays 0 and its price stays null. crit_k,
		/// stamina, the kill and level experience values and the w_coef weights are not carried
		/// over.
		/// </summary>
		public GOHeroTemplateGradeLevel toGradeLevel() {
			return new GOHeroTemplateGradeLevel {
				crit = this.crit,
				d = this.d,
				hp = this.hp,
				weight = this.weight,
			};
		}
	}
	
	public class GOHeroTemplateGradeLevel
	{
		public float hp;

		public float d;

		public float crit;

		public float weight;

		public int exp;

		public RecompenseHelper price;
	}

	public class GOHeroTemplateAbility
	{
		public string type;

		public float attack_success;

		public float attack_fail;

		public float damage_coef;

		public int damage_add;

		public float armor_coef;

		public float heal_coef;

		public float block_chance;

		public float add_rage_coef;

		public float add_rage;

		public int initiative_mod;

		/// <summary>
		/// The -1 defaults here and on crit_damage, and the default of 1 on stamina_reduction_coef,
		/// pass unchanged into GOHeroAbility when nothing overwrites them.
		/// </summary>
		public float crit_chance_static = -1;

		public float crit_chance_mod;

		public float crit_damage = -1;

		public float stamina_reduction_coef = 1;

		public int duration;

		public int buff_duration;

		public GOHeroFaction target_faction = GOHeroFaction.undefined;

		public float additional_freeattack_chance;
	}
}
