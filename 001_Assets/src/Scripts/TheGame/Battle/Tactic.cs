/*
 * Applies a battle tactic to the attacker of a battle step in two phases. preAction runs before
 * the action and gives the attacker a one-round passive buff built from the tactic's per-level
 * coefficients. postAction runs after it and adds lifesteal healing and self-damage to the
 * attacker's entry in the step. Every coefficient array is indexed by Level - 1.
 * BattleTacticAttribute carries a tactic name for tagging, and TacticLibrary loads tactic
 * templates from a JSON file through SimpleLibrary.
 */
using Data.Battle;
using Data.GameObjects;
using System;

namespace Game.Battle
{
    public class BattleTacticAttribute : System.Attribute
    {
        private string _tacticName;

        public BattleTacticAttribute(string tacticName)
        {
            _tacticName = tacticName;
        }

        public string TacticName
        {
            get { return _tacticName; }
        }
    }

    public class Tactic
    {
        protected ILog                          _log;
        protected IBattleModel                  _battleModel;
        protected BattleTacticExtension         _tacticData;

        public Tactic(ILog log, IBattleModel model, BattleTacticExtension tacticData)
        {
            _log            = log;
            _battleModel    = model;
            _tacticData     = tacticData;
        }


        public void preAction(BattleStep step)
        {
            // The step must contain a hero with the Attacker role. That entry's Id is used to look
            // up the live GOHero in the battle model.
            BattleStepHero attackerBsHero = Array.Find(step.Heroes, hero => hero.Role == HeroRole.Attacker);
            GOHero attackerGoHero = _battleModel.getHero(attackerBsHero.Id);

            GOHeroBuff buff = new GOHeroBuff();
            buff.BuffName = _tacticData.TacticName;

            // Each coefficient array is optional; a null array leaves the buff's field at its
            // default. With Level 1 the code reads element 0, so Level must lie between 1 and each
            // array's length.
            if(_tacticData.Tactic.DamageCoef != null)
            {
                buff.DamageCoef = _tacticData.Tactic.DamageCoef[_tacticData.Level - 1];
            }
            if (_tacticData.Tactic.CritDamageCoef != null)
            {
                buff.CritDamageCoef = _tacticData.Tactic.CritDamageCoef[_tacticData.Level - 1];
            }
            if (_tacticData.Tactic.CritChanceMod != null)
            {
                buff.CritChanceMod = _tacticData.Tactic.CritChanceMod[_tacticData.Level - 1];
            }
            if (_tacticData.Tactic.AdditionalRageCoef != null)
            {
                buff.AdditionalRageCoef = _tacticData.Tactic.AdditionalRageCoef[_tacticData.Level - 1];
            }


            buff.BuffAbilityType = AbilityType.Passive;
            buff.BuffType = BuffType.Tactic;
            buff.IsActive = true;
            buff.Rounds = 1;
            attackerGoHero.HeroBuffs.addBuff(buff);
        }

        public void postAction(BattleStep step)
        {
            BattleStepHero attackerBsHero = Array.Find(step.Heroes, hero => hero.Role == HeroRole.Attacker);
            GOHero attackerGoHero = _battleModel.getHero(attackerBsHero.Id);
            
            if (_tacticData.Tactic.VampireCoef != null)
            {
                // The heal is added to the step entry, not to the hero's health directly. For
                // example, BaseMaxHealth 1000 with a coefficient of 0.1 adds 100 to Heal.
                attackerBsHero.Heal += _battleModel.getHero(attackerBsHero.Id).BaseMaxHealth * _tacticData.Tactic.VampireCoef[_tacticData.Level - 1];
            }
            if (_tacticData.Tactic.SelfDamagePercent != null)
            {
                Damage damage = new Damage(_log, null, null);
                // Self-damage is a fraction of current health, not of max health. For example, 50
                // health at 0.5 gives 25 damage.
                float selfDamage = attackerGoHero.CurrentHealth * _tacticData.Tactic.SelfDamagePercent[_tacticData.Level - 1];
                // The damage applies only if the hero would keep more than 1 health. With 50
                // health at 0.5, 25 would remain, so it applies. With 1.5 health at 0.5, only 0.75
                // would remain, so the step is left unchanged.
                if (attackerGoHero.CurrentHealth - selfDamage > 1)
                {
                    damage.addDamage("Self", selfDamage, DamageType.Base);
                    // The new Damage object replaces whatever Damage the step entry held before.
                    attackerBsHero.Damage = damage;
                }
            }
        }

        public BattleTacticExtension getTacticData()
        {
            return _tacticData;
        }
    }

    public class TacticLibrary : SimpleLibrary<Data.Battle.BattleTactic>
    {
        private const string TemplatesFilePath = "battle_tactics.json";

        public TacticLibrary(ILog log, Platform.Storage.ISimpleDiskStorage simpleStorage)
            : base(log, simpleStorage, TemplatesFilePath)
        {
        }
    }
}
