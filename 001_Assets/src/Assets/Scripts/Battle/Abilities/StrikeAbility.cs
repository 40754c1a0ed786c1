/*
 * Shared base for strikes on enemies. onCastSelf empties the dodge list, and onTurn rolls each
 * target's own dodge against its summed block chance. onContinueTurn then damages each target that
 * did not dodge with damage_coef times the subclass's QTE coefficient, plus a possible crit. Both
 * step corrections switch the action type to the dodge variant only when every enemy dodged. Crit
 * chance is the highest static chance among matching buffs, or else the base chance with buff
 * modifiers.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using UnityEngine;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Удар по врагам: уклонение (шанс блока цели), урон с коэффициентом QTE, крит.
    /// </summary>
    public abstract class StrikeAbility : HeroAbility
    {
        // границы результата жеста (Gesture.ClickSuccessMap): Weak < 0.1 <= Normal < 0.5 <= Good < 0.9 <= Great
        protected const float WeakResult = 0.1f;
        protected const float NormalResult = 0.5f;
        protected const float GoodResult = 0.9f;

        /// <summary>
        /// Enemies that dodged this cast. onTurn fills it; onContinueTurn and setActionType read
        /// it; onCastSelf empties it.
        /// </summary>
        protected List<GOHero> _dodged = new List<GOHero>();

        public StrikeAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilitySide abilitySide() => AbilitySide.Enemies;

        protected override string[] buffNames() => new[] { _abilityData.AbilityName };

        /// <summary>Тип шага: удар (или уклонение, если все цели уклонились)</summary>
        protected abstract SequenceType actionType(bool isPlayer, bool isDodge);

        /// <summary>Коэффициент урона по результату QTE</summary>
        protected abstract float qteCoef(float qteResult);

        /// <summary>
        /// The AI chooses the target among live heroes of the requested side only.
        /// </summary>
        protected override GOHero getEnemy(HeroSide side) =>
            _ai.getEnemy(_hero, _heroes.FindAll(hero => hero.Side == side && hero.IsLive).ToArray());

        protected override void onCastSelf(GOHero hero, BattleStepHero attacker) => _dodged.Clear();

        protected override void onTurn(GOHero enemy, BattleStepHero defender)
        {
            // A roll below the target's summed block chance means a dodge. The sum is computed
            // with the attacker's IsMale flag. Example: a roll of 0.2 against a block chance of
            // 0.25 is a dodge.
            if (enemy.dodgeRandom.next() < enemy.HeroBuffs.getSumBlockChance(_hero.IsMale))
                _dodged.Add(enemy);
        }

        protected override void onContinueTurn(float qteResult, GOHero enemy, BattleStepHero defender)
        {
            if (_dodged.Contains(enemy))
                return;
            // The damage multiplier is damage_coef times the QTE coefficient. Example: 1.5 × 0.8 =
            // 1.2.
            defender.Damage = strike(enemy, _abilityData.damage_coef * qteCoef(qteResult));
            // The |= keeps the step marked as a crit once any target took one, so a later non-crit
            // target cannot clear the flag.
            _step.IsCrit |= defender.Damage.isCrit;
        }

        protected override BattleStep correctTurnStep(BattleStep step) => setActionType(step);

        protected override BattleStep correctTurnContinueStep(BattleStep step) => setActionType(step);

        BattleStep setActionType(BattleStep step)
        {
            // With 3 enemies and 2 dodges, the normal action type stays. Only 3 of 3 dodging
            // switches to the dodge variant.
            step.ActionType = actionType(_hero.Side == HeroSide.Player, _dodged.Count == _enemies.Length);
            return step;
        }

        /// <summary>Урон по цели с коэффициентом и возможным критом</summary>
        protected Damage strike(GOHero enemy, float coef)
        {
            Damage damage = new Damage(_log, _hero, enemy);
            damage.applyMod(_abilityData.AbilityName, coef, DamageType.QTE);
            // The crit roll happens after the QTE modifier is applied, and it is made per target.
            if (_rand.NextDouble() < critChance(enemy))
            {
                damage.isCrit = true;
                // A buff's CritDamage, when set, replaces the hero's base multiplier, and
                // CritDamageCoef scales whichever one is used. Example: 2.0 × 1.1 = 2.2.
                damage.critMod = (_hero.HeroBuffs.CritDamage ?? _hero.BaseCritDamage) * _hero.HeroBuffs.CritDamageCoef;
                damage.applyMod("Crit", damage.critMod, DamageType.Crit);
            }
            return damage;
        }

        /// <summary>Шанс крита: постоянный из баффов (по фракции цели) или базовый с модификаторами</summary>
        float critChance(GOHero enemy)
        {
            float? chanceStatic = null;
            for (int i = 0; i < _hero.HeroBuffs.Count; i++)
            {
                GOHeroBuff buff = _hero.HeroBuffs[i];
                // A negative CritChanceStatic means the buff has no static chance. An undefined
                // faction matches any target.
                if (buff.CritChanceStatic >= 0 && (buff.TargetFaction == GOHeroFaction.undefined || buff.TargetFaction == enemy.Faction))
                    chanceStatic = Mathf.Max(chanceStatic ?? 0, buff.CritChanceStatic);
            }
            // If any static buff matched, the highest one is used on its own. Otherwise the chance
            // is base × coef + mod, e.g. 0.1 × 1.5 + 0.05 = 0.2.
            return chanceStatic ?? _hero.BaseCritChance * _hero.HeroBuffs.CritChanceCoef + _hero.HeroBuffs.CritChanceMod;
        }
    }
}
