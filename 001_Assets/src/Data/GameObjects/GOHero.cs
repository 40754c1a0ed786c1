/*
 * Holds one hero's stats, gear lists, abilities and buffs, plus the ability and buff records that
 * belong to it. GOHero implements IHero through lower-case accessors, and GOMissionHero implements
 * the same interface, so code that reads IHero works with either. Health is set up lazily.
 * _currentHealth stays null until CurrentHealth is first read, then starts at BaseMaxHealth, and
 * every later write is clamped. GOHeroAbility can be built from a GOHeroTemplateAbility by copying
 * its tuning values. GOHeroBuff works out a Subtype from which of its effect fields are set.
 */
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Data;
using GameGUI.Windows.Gear;
using Game;
using Game.Auxiliary;
using JetBrains.Annotations;
using UnityEngine;

namespace Data.GameObjects {
	public class GOHero : IHero
	{
		// Data from server
		public string HeroName;

		public bool IsMale;

		public int Level;

		public int EnhanceLevel;

		public GOHeroRarity Rarity;

		public HeroSide Side;

		public RecompenseHelper UpgradePrice;
		public RecompenseHelper UpgradeGearPrice;
		public RecompenseHelper EnhancePremiumPrice, EnhanceBattlePointsPrice;

		public float BaseMaxHealth;
		/// <summary>
		/// Null means health has not been read or set yet. The CurrentHealth getter then fills it
		/// from BaseMaxHealth, so a BaseMaxHealth change made before the first access counts, but
		/// one made after it does not.
		/// </summary>
		protected float? _currentHealth;

		public HeroType heroType;

		public GOHeroFaction Faction = GOHeroFaction.undefined;

		public int ExpToCurrentLvl;

		public int ExpToNextLvl;

		public int KillExperience;

		public float BaseInitiative;
		
		public int GearLevel;

		public float BaseDamage;

		public float BaseCritChance;

		public float BaseCritDamage;

		public int Weight;

		public float BaseWeight;

		public bool FatalityEnabled=true;
		public bool DamageDispersionEnabled = true;

		public string ModelName;
		[CanBeNull] public string Weapon;
		/// <summary>
		/// Starts as an empty array rather than null, so loops over it work without a null check
		/// unless something assigns null.
		/// </summary>
		public string[] EnemiesOrder = new string[0];

		public List<GOHeroAbility> HeroAbilities = new List<GOHeroAbility>();
		public string TacticName = string.Empty;
		public HeroBuffs HeroBuffs = new HeroBuffs();
		public List<GearData> Gear;
		public List<GearData> Gems;
		public List<GearData> Skillbooks;
		
		/// <summary>
		/// These wrapper lists are excluded from JSON and have no initializer, so they stay null
		/// until other code assigns them.
		/// </summary>
		[JsonIgnore]
		public List<GearWrapper> GearWrapped;
		[JsonIgnore]
		public List<GearWrapper> GemsWrapped;
		[JsonIgnore]
		public List<GearWrapper> SkillbooksWrapped;

		public string YoutubeId = null;
		public bool IsEternal = false;

		// Doesn't work for actual stamina
		public int MaxStamina;

		public long Expired_at;

		public string MercId;

		/// <summary>
		/// Reads CurrentHealth, so the first call can also set _currentHealth from BaseMaxHealth.
		/// </summary>
		public bool IsLive
		{
			get { return CurrentHealth > 0f; }
		}

		public float CurrentHealth
		{
			get
			{
				if (_currentHealth == null)
				{
					_currentHealth = BaseMaxHealth;
				}

				return _currentHealth.Value;
			}
			// Clamps into range. A value at or below zero becomes 0, or 10 when IsEternal is set,
			// so an eternal hero stays IsLive after a lethal value. A value above BaseMaxHealth is
			// capped. Example with BaseMaxHealth 100: setting -5 gives 0 (10 if eternal), 130
			// gives 100, and 40 gives 40.
			set
			{
				if (value <= 0f)
				{
					_currentHealth = IsEternal ? 10 : 0;
				}
				else if (value > BaseMaxHealth)
				{
					_currentHealth = BaseMaxHealth;
				}
				else
				{
					_currentHealth = value;
				}
			}
		}

		/// <summary>
		/// The gap between the two experience marks. For example, ExpToCurrentLvl 200 and
		/// ExpToNextLvl 350 give 150.
		/// </summary>
		public int ExpToLevelUp
		{
			get { return ExpToNextLvl - ExpToCurrentLvl; }
		}

		/// <summary>
		/// True for exactly these five HeroType values; every other type counts as not a shooter.
		/// </summary>
		public bool IsShooter
		{
			get
			{
				return heroType == HeroType.Bowman || heroType == HeroType.Dartman || heroType == HeroType.Pistolero ||
				       heroType == HeroType.Rifleman || heroType == HeroType.TwoPistolMan;
			}
		}

		/// <summary>
		/// HACK. Работает под упрощенными предположениями. См. использование.
		/// </summary>
		public GOHeroAbility SpecialAbility
		{
			// Scans in list order and returns the first Special ability, or null if there is none.
			// Any later Special entries are never returned.
			get
			{
				for (var a = 0; a < HeroAbilities.Count; ++a)
				{
					if (HeroAbilities[a].AbilityType == AbilityType.Special) return HeroAbilities[a];
				}

				return null;
			}
		}

		/// <summary>
		/// HACK. Работает под упрощенными предположениями. См. использование.
		/// </summary>
		public GOHeroAbility PassiveAbility
		{
			// Same scan as SpecialAbility: returns the first Passive ability or null.
			get
			{
				for (var a = 0; a < HeroAbilities.Count; ++a)
				{
					if (HeroAbilities[a].AbilityType == AbilityType.Passive) return HeroAbilities[a];
				}

				return null;
			}
		}

        /// <summary>
        /// These IHero accessors return the server fields directly. The gear, gem and skillbook
        /// lists are returned by reference, not copied.
        /// </summary>
        public int level {
			get { return Level; }
		}

		public int enhanceLevel {
			get { return EnhanceLevel; }
		}

		public int gearLevel {
			get { return GearLevel; }
		}

		public List<GearData> gearData {
			get { return Gear; }
		}
		
		public List<GearData> gemsData {
			get { return Gems; }
		}

		public List<GearData> skillbooksData {
			get { return Skillbooks; }
		}

		/// <summary>
		/// Has no initializer, so it is null until other code assigns a random source.
		/// </summary>
		public IRandom dodgeRandom;

	}

	public class GOHeroAbility
	{
		public string AbilityName;

		public AbilityType AbilityType;

		public float damage_add;
		public float damage_coef;
		public float armor_coef;

		public float attack_success;
		public float attack_fail;

		public float heal_coef;
		public float block_chance;
		public float add_rage_coef;
		public float add_rage;

		public int initiative_mod;
		public float crit_chance_static;
		public float crit_chance_mod ;
		public float crit_damage;
		public float stamina_reduction_coef;

		/// <summary>
		/// Дополнительный шанс свободной атаки врага
		/// </summary>
		public float additional_freeattack_chance;

		public int duration;

		public int buff_duration;
		
		public BuffType BuffType;

		public bool IsExtraAbility;

		public bool IsActive = true;

		/// <summary>
		/// These five coefficients have only defaults here. Neither constructor sets them, so the
		/// template constructor leaves them at these values.
		/// </summary>
		public float normal_coef_low = 0.7f;
		public float normal_coef_high = 0.85f;
		public float good_coef_low = 0.95f;
		public float good_coef_high = 1.23f;
		public float perfect_coef = 1.5f;

		public GOHeroFaction target_faction = GOHeroFaction.undefined;




		// Default constructor.
		public GOHeroAbility() { }

		// Temp constructor
		public GOHeroAbility(GOHeroTemplateAbility abilParams) {
			// Copies the tuning values one to one, widening the integer damage_add to float.
			// AbilityName, AbilityType, BuffType and IsExtraAbility are not copied and keep their
			// defaults. The template's -1 defaults for crit_chance_static and crit_damage carry
			// over in place of this class's own 0. A null abilParams throws at this first read.
			damage_add = abilParams.damage_add;
			damage_coef = abilParams.damage_coef;
			armor_coef = abilParams.armor_coef;
			attack_fail = abilParams.attack_fail;
			attack_success = abilParams.attack_success;
			target_faction = abilParams.target_faction;
			heal_coef = abilParams.heal_coef;
			block_chance = abilParams.block_chance;
			add_rage_coef = abilParams.add_rage_coef;
			add_rage = abilParams.add_rage;
			initiative_mod = abilParams.initiative_mod;
			crit_chance_static = abilParams.crit_chance_static;
			crit_chance_mod = abilParams.crit_chance_mod;
			crit_damage = abilParams.crit_damage;
			stamina_reduction_coef = abilParams.stamina_reduction_coef;
			additional_freeattack_chance = abilParams.additional_freeattack_chance;
			duration = abilParams.duration;
			buff_duration = abilParams.buff_duration;
		}
	}
	public class GOHeroBuff
	{
		public string BuffName;
		public bool IsActive;
		public bool ShowInInterface;

		public GOHero Buffer;
		public bool RemoveOnBufferDeath;
		public int Rounds;
		public bool IsInfinite;
		public AbilityType BuffAbilityType;
		public BuffType BuffType;
		/// <summary>
		/// HACK: Пока не анализируется.
		/// </summary>
		public BuffSubtype Subtype
		{
			get
			{
				// Checks run in order and the first match wins. A Passive BuffType always gives
				// Passive. Otherwise any damage term, stun, provoker or Poisoned gives Attack.
				// Otherwise armor or block gives Defend, and anything else falls back to Passive.
				// MaleBlockChance and PoisonedPassive are not checked. Example: a non-passive buff
				// with DamageCoef 0.2 and BlockChance 0.1 reports Attack.
				if (BuffType == BuffType.Passive) return BuffSubtype.Passive;
				else
				if (AdditionalDamage != 0f || DamageCoef != 0f || RangeDamageCoef != 0f || Stun || Provoker != null || Poisoned) return BuffSubtype.Attack;
				else
				if (ArmorCoef != 0f || BlockChance != 0f) return BuffSubtype.Defend;
				else return BuffSubtype.Passive;
			}
		}

		//buff effects
		public float AdditionalDamage;
		public float DamageCoef;
		public float RangeDamageCoef;
		public float ArmorCoef;
		public float AdditionalRageCoef;
		public float SpecialRageValue;
		/// <summary>
		/// Defaults to -1, as CritDamage does, while the other effect fields default to 0. These
		/// match the -1 defaults in GOHeroTemplateAbility.
		/// </summary>
		public float CritChanceStatic = -1;
		public float CritChanceCoef;
		public float CritChanceMod;
		public float CritDamage = -1;
		public float CritDamageCoef;
		/// <summary>
		/// Defaults to 1 rather than 0, matching stamina_reduction_coef in GOHeroTemplateAbility.
		/// </summary>
		public float StaminaReductionCoef = 1;
		public float SelfDamagePercent;
		public float BlockChance;
		public float MaleBlockChance;
		public float AdditionalHealth;
		public bool Stun;
		public bool Poisoned;
		public bool PoisonedPassive;
		public float PoisonDamage;
		public GOHeroFaction TargetFaction = GOHeroFaction.undefined;
		public GOHero Provoker;

		public int InitiativeMod;
	}
}
