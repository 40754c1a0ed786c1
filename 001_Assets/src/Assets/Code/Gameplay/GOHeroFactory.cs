/*
 * Builds a GOHero from the heroes library templates plus a hero's gear, gem and skillbook data.
 * The IHero overload takes the gear lists and mercenary fields from a PlayerHero or GOMissionHero
 * and passes them to the parameter overload. That overload runs a fixed sequence: base stats from
 * level and enhance level, gear and gem bonuses added to those stats, abilities from default,
 * faction, hero and equipped skillbooks, the faction tactic, and finally current health and
 * Weight. Weight comes last because it reads the bonus-adjusted stats. removeExtraAbility reverses
 * the skillbook ability step by name.
 */
using Data.GameObjects;
using Game.Gear;
using GameGUI.Windows.Gear;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game {
	public class GOHeroFactory : IGOHeroFactory {
		/// <summary>
		/// Divisor applied at the end of the Weight formula in setAftermath.
		/// </summary>
		const double WeightConst = 73.43933177;
		IHeroesLibrary _heroesLib;
		ISimpleLibrary<GearTemplate> _gearLibrary;
		ISimpleLibrary<HeroGearTemplate> _heroGearLibrary;

		/// <summary>
		/// Read through instance whenever skillbooks must be wrapped, by loadGearAbilities and
		/// removeExtraAbility.
		/// </summary>
		readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();
		public GOHeroFactory(IHeroesLibrary heroesLib, ISimpleLibrary<GearTemplate> gearLibrary, ISimpleLibrary<HeroGearTemplate> heroGearLibrary) {
			_heroesLib = heroesLib;
			_gearLibrary = gearLibrary;
			_heroGearLibrary = heroGearLibrary;
		}

		/// <summary>
		/// For any other IHero type the lists stay null and expiredAt stays 0. Merc fields are
		/// copied onto the result only for a GOMissionHero with a non-empty merc_id.
		/// </summary>
		public GOHero getHero(string heroName, IHero hero) {
			PlayerHero playerHero = hero as PlayerHero;
			GOMissionHero missionHero = hero as GOMissionHero;
			List<GearData> gearData = null;
			List<GearData> gemsData = null;
			List<GearData> skillbooksData = null;

			long expiredAt = 0L;
			string mercId = null;
			if (playerHero != null) {
				gearData = playerHero.gearData;
				gemsData = playerHero.gemsData;
				skillbooksData = playerHero.skillbooksData;

				expiredAt = playerHero.expired_at;
				mercId = playerHero.merc_id;
			}
			if(missionHero != null) {
				gearData = missionHero.gearData;
				gemsData = missionHero.gemsData;
				skillbooksData = missionHero.skillbooksData;

				expiredAt = missionHero.expired_at;
				mercId = missionHero.merc_id;
			}

			GOHero result = getHero(heroName, hero.level, hero.enhanceLevel, hero.gearLevel, gearData, gemsData, skillbooksData);
			if(missionHero != null && !string.IsNullOrEmpty(missionHero.merc_id)) {
				addMercInfo(ref result, expiredAt, mercId);
			}
			return result;
		}

		public GOHero getHero(string heroName, int level, int enhanceLevel, int gearLevel = 0,
			List<GearData> gearData = null, List<GearData> gemsData = null, List<GearData> skillBooksData = null) {
			GOHero hero = new GOHero() {HeroName = heroName};
			GOHeroTemplate heroFromLib = _heroesLib.heroById(heroName);
			GOHeroTemplate factionFromLib = _heroesLib.factionById(heroFromLib.faction.ToString());
            
			// Must run before loadHeroGear, because percent gear bonuses scale the base stats set
			// here and the fuse price reads Rarity.
			loadHeroParams(ref hero, level, enhanceLevel, heroFromLib);
			loadHeroGear(ref hero, gearLevel, gearData, gemsData, skillBooksData);
			// Abilities are appended to HeroAbilities in default, faction, hero, then skillbook
			// order, and entries with the same name are not merged.
			loadHeroAbilities(ref hero, _heroesLib.defaultParams.abilities);
			loadHeroAbilities(ref hero, factionFromLib.parameters.abilities);
			loadHeroAbilities(ref hero, heroFromLib.parameters.abilities);
			loadGearAbilities(ref hero);
			loadHeroTactic(ref hero, factionFromLib);
			// Runs last because CurrentHealth and Weight read the final, bonus-adjusted stats.
			setAftermath(ref hero, heroFromLib, skillBooksData);

			return hero;
		}

		/// <summary>
		/// Find returns the first ability with a matching name, so at most one entry is removed per
		/// skill key. When nothing matches, Remove receives null and the list is left unchanged.
		/// </summary>
		public void removeExtraAbility(ref GOHero hero) {
			List<GearWrapper> skillBooksWrapper = _gearModel.instance.wrapHeroSkillBooks(hero);
			foreach(GearWrapper skillBook in skillBooksWrapper) {
				if(!string.IsNullOrEmpty(skillBook.id)
					&& skillBook.templateTier != null && skillBook.templateTier.skill != null) {
					foreach(KeyValuePair<string, GOHeroTemplateAbility> ability in skillBook.templateTier.skill) {
						GOHeroAbility heroAbility = hero.HeroAbilities.Find(x => x.AbilityName == ability.Key);
						hero.HeroAbilities.Remove(heroAbility);
					}
				}
			}
		}

		#region private
		void addMercInfo(ref GOHero hero, long expired_at, string mercId) {
			hero.Expired_at = expired_at;
			hero.MercId = mercId;
		}

		void loadHeroParams(ref GOHero hero, int level, int enhanceLevel, GOHeroTemplate heroFromLib) {
			hero.heroType = heroFromLib.type;
			hero.Level = level;
			hero.Rarity = heroFromLib.rarity;
			hero.IsMale = heroFromLib.gender == 1;
			hero.Faction = heroFromLib.faction;
			// A template stamina of 0 falls back to the library's max stamina for the hero's
			// rarity, keyed by the rarity as a string.
			hero.MaxStamina = heroFromLib.parameters.stamina == 0 ? _heroesLib.maxStamina[heroFromLib.rarity.ToString()] : heroFromLib.parameters.stamina;
			hero.EnhanceLevel = enhanceLevel;
			hero.YoutubeId = heroFromLib.youtube_id;
			_heroesLib.getEnhancePrice(enhanceLevel, hero.Rarity, out hero.EnhancePremiumPrice, out hero.EnhanceBattlePointsPrice);

			// The multiplier stays 1 at enhance level 0. Otherwise it is looked up by enhance
			// level and then by hero level string, so hp 100 with a bonus of 1.2 gives
			// BaseMaxHealth 120.
			float enhanceBonus = 1.0f;
			if (enhanceLevel > 0) {
				enhanceBonus = _heroesLib.enhanceBonuses[enhanceLevel][level.ToString()];
			}
			// Levels 0 and 1 use the template's own parameters, while higher levels use the levels
			// table. ExpToCurrentLvl below still indexes levels[level] in every case.
			GOHeroTemplateGradeLevel levelParams = level <= 1
				? heroFromLib.parameters.toGradeLevel() : heroFromLib.levels[level];
			hero.BaseMaxHealth = levelParams.hp * enhanceBonus;
			hero.BaseDamage = levelParams.d * enhanceBonus;
			hero.BaseCritChance = levelParams.crit;
			hero.BaseWeight = levelParams.weight;
			hero.ModelName = string.IsNullOrEmpty(heroFromLib.model_prefab) ? hero.HeroName : heroFromLib.model_prefab;
			hero.Weapon = string.IsNullOrEmpty(heroFromLib.weapon_prefab) ? _heroesLib.defaultParams.weapon_prefab : heroFromLib.weapon_prefab;
			hero.BaseCritDamage = (float)heroFromLib.parameters.crit_k;
			hero.BaseInitiative = heroFromLib.parameters.pr;
			hero.ExpToCurrentLvl = heroFromLib.levels[level].exp;
			// At the maximum level, ExpToNextLvl and UpgradePrice keep their default values.
			if (level < _heroesLib.maximumHeroLevel) {
				hero.ExpToNextLvl = heroFromLib.levels[level + 1].exp;
				hero.UpgradePrice = heroFromLib.levels[level + 1].price;
			}
		}

		void loadHeroGear(ref GOHero hero, int gearLevel,
			List<GearData> gearData, List<GearData> gemsData, List<GearData> skillbooksData) {
			hero.GearLevel = gearLevel;
			hero.Gear = gearData;
			hero.Gems = gemsData;
			hero.Skillbooks = skillbooksData;
			// The price is for fusing up to the next gear level.
			hero.UpgradeGearPrice = _heroesLib.getFusePrice(gearLevel + 1, hero.Rarity);

			List<ItemAttribute> heroGearLevelBonus = null;
			HeroGearTemplate heroGear = _heroGearLibrary.itemById(hero.HeroName);
			// Gear level 0 gets no hero-gear tier bonus. Otherwise the tier is looked up by the
			// gear level as a string.
			if (heroGear != null && heroGear.tier != null && gearLevel != 0) {
				heroGearLevelBonus = heroGear.tier[gearLevel.ToString()].attributes;
			}
			// Each call works on the value left by the previous one, so gem percent bonuses on hp
			// scale the hp already raised by gear. Gems add only hp and damage, and crit comes
			// only from gear.
			addParameterBonus(ref hero.BaseMaxHealth, heroGearLevelBonus, gearData, ItemAttribute.Param.hp);
			addParameterBonus(ref hero.BaseDamage, heroGearLevelBonus, gearData, ItemAttribute.Param.d);
			addParameterBonus(ref hero.BaseCritChance, heroGearLevelBonus, gearData, ItemAttribute.Param.crit);
			addParameterBonus(ref hero.BaseMaxHealth, null, gemsData, ItemAttribute.Param.hp);
			addParameterBonus(ref hero.BaseDamage, null, gemsData, ItemAttribute.Param.d);
		}

		/// <summary>
		/// Collects attributes of the given param from the level bonuses and from the template tier
		/// of each gear item with equipped == 1. Percent attributes are computed against the
		/// parameter's entry value, summed with the flat ones, and added once. For example, 100
		/// with +0.1 percent and +5 flat becomes 115.
		/// </summary>
		void addParameterBonus(ref float parameter, List<ItemAttribute> gearLevelbonuses, List<GearData> gearData, ItemAttribute.Param type) {
			List<ItemAttribute> attributes = new List<ItemAttribute>();
			float percent = 0f;

			if (gearLevelbonuses != null) {
				attributes.AddRange(gearLevelbonuses.FindAll((ItemAttribute item) => { return item.param == type; }));
			}

			if (gearData != null) {
				foreach (GearData gearItem in gearData) {
					if (gearItem.equipped != 1) {
						continue;
					}
					GearTemplate itemTemplate = _gearLibrary.itemById(gearItem.item_id);
					string key = gearItem.tier.ToString();
					// Gear with no template, or without the stored tier, adds nothing.
					if (itemTemplate != null && itemTemplate.tier != null && itemTemplate.tier.ContainsKey(key)) {
						TierData tierData = itemTemplate.tier[key];
						attributes.AddRange(tierData.attributes.FindAll((ItemAttribute item) => { return item.param == type; }));
					}
				}
			}
			for (int i = 0; i < attributes.Count; i++) {
				ItemAttribute item = attributes[i];
				switch (item.type) {
					case ItemAttribute.AttributeType.percent:
						percent += item.value * parameter;
						break;
					default:
						percent += item.value;
						break;
				}
			}
			parameter += percent;
		}

		void loadGearAbilities(ref GOHero hero) {
			List<GearWrapper> skillBooksWrapper = _gearModel.instance.wrapHeroSkillBooks(hero);
			foreach(GearWrapper skillBook in skillBooksWrapper) {
				if(!string.IsNullOrEmpty(skillBook.id)
					&& skillBook.templateTier != null && skillBook.templateTier.skill != null) {
					loadHeroAbilities(ref hero, skillBook.templateTier.skill, true);
				}
			}
		}

		/// <summary>
		/// An empty type defaults to Active. Any other type is parsed case-insensitively, and
		/// Enum.Parse throws if the name is not an AbilityType member.
		/// </summary>
		void loadHeroAbilities(ref GOHero hero, Dictionary<string, GOHeroTemplateAbility> templateAbilities, bool extraAbility = false) {
			foreach (KeyValuePair<string, GOHeroTemplateAbility> templateAbility in templateAbilities) {
				GOHeroTemplateAbility abilityTemplate = templateAbility.Value;
				GOHeroAbility ability = new GOHeroAbility(abilityTemplate);
				ability.AbilityName = templateAbility.Key;
				if (String.IsNullOrEmpty(abilityTemplate.type)) {
					ability.AbilityType = AbilityType.Active;
				} else {
					ability.AbilityType = (AbilityType)Enum.Parse(typeof(AbilityType), abilityTemplate.type, true);
				}
				ability.IsExtraAbility = extraAbility;
				hero.HeroAbilities.Add(ability);
			}
		}

		/// <summary>
		/// getHero passes the faction template here, so the tactic comes from the faction, not from
		/// the hero.
		/// </summary>
		void loadHeroTactic(ref GOHero hero, GOHeroTemplate heroTemplate) {
			hero.TacticName = heroTemplate.tactic;
		}

		/// <summary>
		/// Only the first skillbook entry is read, and only when it is equipped; otherwise a new
		/// BookParams is used.
		/// </summary>
		void setAftermath(ref GOHero hero, GOHeroTemplate heroFromLib, List<GearData> skillbooksData) {
			BookParams bookParams = new BookParams();
			if (skillbooksData != null && skillbooksData.Any()) {
				GearData skillBook = skillbooksData.FirstOrDefault();
				if(skillBook != null && skillBook.item_id != null && skillBook.equipped == 1) {
					GearTemplate itemTemplate = _gearLibrary.itemById(skillBook.item_id);
					bookParams = itemTemplate.tier[skillBook.tier.ToString()].w_params;
				}
			}
            
			hero.CurrentHealth = hero.BaseMaxHealth;
			// The crit, damage and hp coefficients are multiplied by the book values, while the
			// initiative coefficient is added.
			double wCoefCrit = heroFromLib.parameters.w_coef_crit * bookParams.w_coef_crit;
			double wCoefD = heroFromLib.parameters.w_coef_d * bookParams.w_coef_d;
			double wCoefPr = heroFromLib.parameters.w_coef_pr + bookParams.w_coef_pr;
			double wCoefHp = heroFromLib.parameters.w_coef_hp * bookParams.w_coef_hp;
			// The result is hp × damage × crit factor × initiative factor × coefficients ÷
			// WeightConst, then rounded. The initiative factor is 1 + 0.5 × (BaseInitiative +
			// wCoefPr − 1) / 14, so a sum of 1 gives 1 and a sum of 15 gives 1.5.
			hero.Weight = Common.Utils.roundDouble(hero.BaseMaxHealth*hero.BaseDamage*(1+hero.BaseCritChance
				* (hero.BaseCritDamage-1)) * (1 + 0.5 * (hero.BaseInitiative + wCoefPr - 1)/14)*wCoefHp
				* wCoefD * wCoefCrit / WeightConst);
		}
		#endregion
	}
}
