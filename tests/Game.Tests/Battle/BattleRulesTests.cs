/*
 * Checks the battle's rules on small teams built from the data's heroes, using the container of
 * the shared fixture's server that has reached the first region. Three helpers set the battle up.
 * hero builds a hero on a chosen side. setUp builds one ability by name and binds it to a caster
 * and the heroes it may touch. battle builds a model and generator, starts the first segment and
 * sorts the turn order. Tests then step single abilities through turn and turnContinued with a
 * gesture quality, or step the whole model, and compare damage, buffs, rage and turn order with
 * the data's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.Battle;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Battle;
using Game.Battle.Generator;
using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Battle
{
	/// <summary>The battle's rules on small teams of the data's heroes: turns, abilities, rage, free attack, an auto battle to its end.</summary>
	public class BattleRulesTests : IClassFixture<BattleFlowTests.Start>
	{
		/// <summary>
		/// The heroes whose ability lists the first test walks; each name must be known to the hero
		/// factory.
		/// </summary>
		private static readonly string[] DataHeroes = { "captain", "gunner", "navigator", "skeleton_pirate", "skeleton_gunner", "spanish_soldier", "spanish_musketeer" };

		/// <summary>
		/// Every factory, table, log and AI the helpers use comes from this container.
		/// </summary>
		private readonly IIoC _ioc;

		public BattleRulesTests(BattleFlowTests.Start start)
		{
			Assert.True(start.inRegion);
			_ioc = start.server.ioc;
		}

		/// <summary>
		/// The side is set after the factory builds the hero, so any data hero can fight on either
		/// team; the dodge randomizer comes from the container's pseudorandom table.
		/// </summary>
		private GOHero hero(string name, HeroSide side, int level = 1)
		{
			GOHero result = _ioc.getClass<IGOHeroFactory>().getHero(name, level, 0);
			result.Side = side;
			result.dodgeRandom = _ioc.getClass<IPseudorandomTable>().getRandomizer(7);
			return result;
		}

		/// <summary>
		/// Returns null when the hero has no ability of that name, so a wrong name fails later on
		/// the dereference.
		/// </summary>
		private static GOHeroAbility ability(GOHero hero, string name) => hero.HeroAbilities.Find(x => x.AbilityName == name);

		/// <summary>
		/// Each call builds a new ability object from a new factory and passes it the caster's data
		/// entry of that name. Buffs that an earlier ability's beforeBattle put on the heroes are
		/// read by an ability set up afterwards, which is why the crit tests set up their attack
		/// again.
		/// </summary>
		private IHeroAbility setUp(string name, GOHero caster, List<GOHero> all, IBattleGenerator generator = null)
		{
			IHeroAbility result = new HeroAbilityFactory(_ioc.getClass<ILog>(), new RandomWithChance(1)).getAbility(name);
			result.setUp(caster, all, ability(caster, name), _ioc.getClass<IBattleGeneratorAI>(), generator);
			return result;
		}

		/// <summary>
		/// The calls go in this order: init, initBattle, startNextBattleSegment, then
		/// initialSortHeroes. Tests read getTurnOrder and call turnEnd only after these steps. The
		/// team is one array, and the enemies go in a single pack. The modifier names the battle's
		/// condition ("fog", "rain", "poison_gas", an ambush) or is empty.
		/// </summary>
		private BattleModel battle(GOHero[] team, GOHero[] enemies, out BattleGenerator generator, string modifier = "")
		{
			BattleModel model = IoCUtility.instantiateWithDependencies<BattleModel>(_ioc);
			generator = IoCUtility.instantiateWithDependencies<BattleGenerator>(_ioc);
			model.init(new BattleFlowParameters(), new BattleSettings { attackProbability = 50 }, generator, new BattleResult(), true, false,
				modifier, 100, new Dictionary<string, float>(), new Dictionary<string, float>(), team, new[] { new HeroesPack { heroes = enemies } });
			model.initBattle();
			model.startNextBattleSegment();
			generator.initialSortHeroes();
			return model;
		}

		/// <summary>
		/// Special abilities are left out of the class check, but each hero must still carry one.
		/// </summary>
		[Fact]
		public void every_ability_of_the_data_heroes_has_its_class_and_the_default_attacks()
		{
			var factory = new HeroAbilityFactory(_ioc.getClass<ILog>(), new RandomWithChance(1));
			foreach (string name in DataHeroes)
			{
				GOHero data = hero(name, HeroSide.Player);
				Assert.Contains(data.HeroAbilities, x => x.AbilityType == AbilityType.Attack);
				Assert.Contains(data.HeroAbilities, x => x.AbilityType == AbilityType.FreeAttack);
				// (the Special ability names the portrait's skill: the battle runs none)
				Assert.All(data.HeroAbilities.FindAll(x => x.AbilityType != AbilityType.Special), x => Assert.NotNull(factory.getAbility(x.AbilityName)));
				Assert.NotNull(data.SpecialAbility);
			}
			Assert.NotNull(factory.getAbility(AbilityName.FreeAttackAOE));
			Assert.NotNull(factory.getAbility(AbilityName.FactionDamageBonus));
		}

		/// <summary>
		/// generateBattle plays every turn itself. Exactly one side may have a live hero, and that
		/// side must match isWin.
		/// </summary>
		[Fact]
		public void an_auto_battle_is_fought_by_turns_until_one_side_is_dead()
		{
			GOHero[] team = { hero("captain", HeroSide.Player, 5), hero("gunner", HeroSide.Player, 3) };
			GOHero[] enemies = { hero("skeleton_pirate", HeroSide.Enemy), hero("spanish_soldier", HeroSide.Enemy) };
			BattleModel model = battle(team, enemies, out BattleGenerator generator);

			model.generateBattle();

			Assert.True(model.isBattleComplete);
			bool playerAlive = team.Any(x => x.IsLive), enemyAlive = enemies.Any(x => x.IsLive);
			Assert.NotEqual(playerAlive, enemyAlive);
			Assert.Equal(playerAlive, model.isWin);
			Assert.True(generator.heroesTurnsCount > 2);
			Assert.True(generator.dmg > 0);
		}

		[Fact]
		public void the_fastest_hero_turns_first_and_a_hit_deals_damage_by_the_gesture_result_and_fills_the_rage()
		{
			GOHero captain = hero("captain", HeroSide.Player, 5);
			captain.BaseCritChance = 0;
			GOHero skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			BattleModel model = battle(new[] { captain }, new[] { skeleton }, out BattleGenerator generator);
			Assert.Equal(10, generator.getPlayerRage()); // init_rage of the captain

			BattleStep step = model.generateNextBattleStep();
			Assert.Equal(SequenceType.Hit, step.ActionType);
			step = model.generateNextBattleStepWithQTE(0.95f); // great: perfect_coef 1.5
			BattleStepHero defender = step.Heroes.Single(x => x.Role == HeroRole.Defender);
			Assert.Equal(captain.BaseDamage * 1.5f, defender.Damage.fullDamage, 3);
			Assert.Equal(skeleton.BaseMaxHealth - captain.BaseDamage * 1.5f, skeleton.CurrentHealth, 3);
			Assert.Equal(10 + 10, generator.getPlayerRage()); // + attackRage of battle_parameters (the damage's rage goes to the side hit)
		}

		[Theory]
		[InlineData(0.05f, 0.5f)]    // weak: attack_fail
		[InlineData(0.3f, 0.775f)]   // normal: half way between 0.7 and 0.85
		[InlineData(0.7f, 1.09f)]    // good: half way between 0.95 and 1.23
		[InlineData(1f, 1.5f)]       // great: perfect_coef
		public void an_attack_deals_its_coefficient_of_the_damage_by_the_gesture_quality(float qte, float coef)
		{
			GOHero gunner = hero("gunner", HeroSide.Player), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			gunner.BaseCritChance = 0;
			IHeroAbility attack = setUp("attack", gunner, new List<GOHero> { gunner, skeleton });

			Assert.Equal(0, attack.turn().Heroes[1].Damage.fullDamage);
			BattleStep step = attack.turnContinued(qte);

			Assert.Equal("attack", step.SpecialName);
			Assert.Equal(gunner.BaseDamage * coef, step.Heroes[1].Damage.fullDamage, 3);
		}

		[Fact]
		public void a_crit_multiplies_the_damage_and_bonus_crit_damage_raises_the_multiplier()
		{
			GOHero gunner = hero("gunner", HeroSide.Player), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			gunner.BaseCritChance = 1;
			var all = new List<GOHero> { gunner, skeleton };
			IHeroAbility attack = setUp("attack", gunner, all);
			attack.turn();
			BattleStep step = attack.turnContinued(1f);
			Assert.True(step.IsCrit);
			Assert.Equal(gunner.BaseDamage * 1.5f * gunner.BaseCritDamage, step.Heroes[1].Damage.fullDamage, 2);

			setUp(AbilityName.BonusCritDamage, gunner, all).beforeBattle();
			attack = setUp("attack", gunner, all);
			attack.turn();
			Assert.Equal(gunner.BaseDamage * 1.5f * 1.8f, attack.turnContinued(1f).Heroes[1].Damage.fullDamage, 2);
		}

		[Fact]
		public void faction_crit_crits_only_heroes_of_its_faction()
		{
			GOHero navigator = hero("navigator", HeroSide.Player);
			navigator.BaseCritChance = 0;
			ability(navigator, AbilityName.CritConstant).crit_chance_static = 1;
			GOHero skeleton = hero("skeleton_pirate", HeroSide.Enemy), spaniard = hero("spanish_soldier", HeroSide.Enemy);

			setUp(AbilityName.CritConstant, navigator, new List<GOHero> { navigator, skeleton }).beforeBattle();
			IHeroAbility attack = setUp("attack", navigator, new List<GOHero> { navigator, skeleton });
			attack.turn();
			Assert.True(attack.turnContinued(1f).IsCrit);

			attack = setUp("attack", navigator, new List<GOHero> { navigator, spaniard });
			attack.turn();
			Assert.False(attack.turnContinued(1f).IsCrit);
		}

		[Fact]
		public void block_aura_makes_the_allies_dodge_an_attack()
		{
			GOHero soldier = hero("spanish_soldier", HeroSide.Enemy), musketeer = hero("spanish_musketeer", HeroSide.Enemy);
			GOHero captain = hero("captain", HeroSide.Player);
			ability(soldier, AbilityName.DodgeAura).block_chance = 1;
			var all = new List<GOHero> { captain, soldier, musketeer };

			BattleStep aura = setUp(AbilityName.DodgeAura, soldier, all).turn();
			Assert.Equal(SequenceType.SpecialDefend, aura.ActionType);
			Assert.All(aura.Heroes, x => Assert.True(x.AddBuff && x.IsPositiveBuff));
			Assert.Equal(1f, musketeer.HeroBuffs.getSumBlockChance(true));

			IHeroAbility attack = setUp("attack", captain, all);
			Assert.Equal(SequenceType.Dodge, attack.turn().ActionType);
			BattleStep step = attack.turnContinued(1f);
			Assert.Equal(SequenceType.Dodge, step.ActionType);
			Assert.Equal(0, step.Heroes[1].Damage.fullDamage);
		}

		[Fact]
		public void berserk_strikes_at_once_and_raises_the_heroes_damage_for_its_rounds()
		{
			GOHero captain = hero("captain", HeroSide.Player), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			captain.BaseCritChance = 0;
			BattleStep step = setUp(AbilityName.Berserk, captain, new List<GOHero> { captain, skeleton }).turn();

			Assert.Equal(SequenceType.Special, step.ActionType);
			Assert.True(step.isSpecial);
			Assert.Equal(captain.BaseDamage * 2f, step.Heroes[1].Damage.fullDamage, 3); // damage_coef 2 as the buff, attack_success 1
			Assert.Equal(2f, captain.HeroBuffs.DamageCoef);
			Assert.Equal(2, captain.HeroBuffs[0].Rounds);
		}

		[Fact]
		public void initiative_buff_and_debuff_change_the_initiative_of_allies_and_enemies_and_crit_aura_the_crit_chance()
		{
			GOHero navigator = hero("navigator", HeroSide.Player), gunner = hero("gunner", HeroSide.Player);
			GOHero skeletonGunner = hero("skeleton_gunner", HeroSide.Enemy), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			var all = new List<GOHero> { navigator, gunner, skeletonGunner, skeleton };

			setUp(AbilityName.InitiativeBuff, navigator, all).turn();
			Assert.Equal(2, navigator.HeroBuffs.InitiativeMod);
			Assert.Equal(2, gunner.HeroBuffs.InitiativeMod);
			Assert.Equal(0, skeleton.HeroBuffs.InitiativeMod);

			BattleStep debuff = setUp(AbilityName.InitiativeDebuff, skeletonGunner, all).turn();
			Assert.Equal(0, navigator.HeroBuffs.InitiativeMod); // +2 of the buff, -2 of the enemies' debuff
			Assert.Equal(0, skeletonGunner.HeroBuffs.InitiativeMod);
			Assert.All(debuff.Heroes.Where(x => x.Role == HeroRole.Defender), x => Assert.False(x.IsPositiveBuff));

			setUp(AbilityName.CritAura, gunner, all).turn();
			Assert.Equal(0.2f, navigator.HeroBuffs.CritChanceMod, 3);
			Assert.Equal(0f, skeleton.HeroBuffs.CritChanceMod, 3);
		}

		[Fact]
		public void a_kill_by_an_attack_gives_the_killer_a_free_attack_next()
		{
			GOHero captain = hero("captain", HeroSide.Player, 5);
			GOHero skeleton = hero("skeleton_pirate", HeroSide.Enemy), spaniard = hero("spanish_soldier", HeroSide.Enemy);
			skeleton.CurrentHealth = 1;
			spaniard.BaseInitiative = 0;
			BattleModel model = battle(new[] { captain }, new[] { skeleton, spaniard }, out BattleGenerator generator);
			generator.setNextEnemy(skeleton);

			model.generateNextBattleStep();
			BattleStep step = model.generateNextBattleStepWithQTE(1f);
			Assert.True(step.isDeathType);
			generator.turnEnd();

			HeroTurnMeta next = generator.getTurnOrder()[0];
			Assert.Equal(AbilityType.FreeAttack, next.abilityType);
			Assert.Equal(0, next.heroId);
			step = model.generateNextBattleStep();
			Assert.Equal("free_attack", step.SpecialName);
			Assert.Equal(SequenceType.FreeAttack, step.ActionType);
		}

		[Fact]
		public void fog_gives_every_hero_its_dodge_chance_and_rain_lowers_the_shooters_damage()
		{
			GOHero gunner = hero("gunner", HeroSide.Player), captain = hero("captain", HeroSide.Player), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			battle(new[] { gunner, captain }, new[] { skeleton }, out _, "fog");
			Assert.All(new[] { gunner, captain, skeleton }, x => Assert.Equal(0.15f, x.HeroBuffs.getSumBlockChance(false), 3));

			gunner = hero("gunner", HeroSide.Player); captain = hero("captain", HeroSide.Player); skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			battle(new[] { gunner, captain }, new[] { skeleton }, out _, "rain");
			Assert.Equal(gunner.BaseDamage * 0.8f, new Damage(null, gunner, skeleton).fullDamage, 3);
			Assert.Equal(captain.BaseDamage, new Damage(null, captain, skeleton).fullDamage, 3);
		}

		[Fact]
		public void poison_gas_hurts_each_hero_at_its_turn()
		{
			GOHero captain = hero("captain", HeroSide.Player, 5), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			BattleModel model = battle(new[] { captain }, new[] { skeleton }, out _, "poison_gas");

			model.generateNextBattleStep();

			Assert.Equal(captain.BaseMaxHealth - 20, captain.CurrentHealth, 3);
			Assert.Equal(skeleton.BaseMaxHealth, skeleton.CurrentHealth, 3);
		}

		[Fact]
		public void poison_gas_that_kills_a_hero_at_its_turn_with_rage_on_lets_the_battle_run_to_its_end()
		{
			GOHero captain = hero("captain", HeroSide.Player, 5), gunner = hero("gunner", HeroSide.Player, 5), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			captain.CurrentHealth = 20; // the gas's poison_dmg: its first turn is a poison step with no attacker
			BattleModel model = battle(new[] { captain, gunner }, new[] { skeleton }, out _, "poison_gas");

			model.generateBattle();

			Assert.True(model.isBattleComplete);
			Assert.False(captain.IsLive);
			Assert.Equal(gunner.IsLive, model.isWin);
		}

		[Theory]
		[InlineData("ambush_enemy", HeroSide.Enemy)]
		[InlineData("ambush_player", HeroSide.Player)]
		[InlineData("", HeroSide.Player)]
		public void an_ambush_gives_its_side_initiative_and_the_first_turn(string modifier, HeroSide first)
		{
			GOHero captain = hero("captain", HeroSide.Player), skeleton = hero("skeleton_pirate", HeroSide.Enemy);
			skeleton.BaseInitiative = captain.BaseInitiative - 1;
			battle(new[] { captain }, new[] { skeleton }, out BattleGenerator generator, modifier);

			Assert.Equal(first == HeroSide.Player ? 0 : 1, generator.getTurnOrder()[0].heroId);
		}
	}
}
