/*
 * Declares one hero ability. setUp binds it to its hero, all heroes, its ability data, the AI and
 * the generator, and beforeBattle runs before the fight. turn and turnContinued each produce a
 * step and each has a before-damage and an after-damage correction hook taking that step and a
 * hero role.
 */
namespace Game.Battle.Generator {
    using System.Collections.Generic;

    using Data.Battle;
    using Data.GameObjects;

    public interface IHeroAbility {
        void beforeBattle();
        BattleStep turn();
        BattleStep turnCorrectBeforeDamage(BattleStep step, HeroRole heroRole);
        BattleStep turnCorrectAfterDamage(BattleStep step, HeroRole heroRole);
        /// <summary>
        /// turnContinued receives the QTE result as a float; its extra data argument is optional
        /// and defaults to null.
        /// </summary>
        BattleStep turnContinued(float qteResult, object data = null);
        BattleStep turnContinueCorrectBeforeDamage(BattleStep step, HeroRole heroRole);
        BattleStep turnContinueCorrectAfterDamage(BattleStep step, HeroRole heroRole);
        void setUp(
            GOHero hero,
            List<GOHero> allHeroes,
            GOHeroAbility abilityData,
            IBattleGeneratorAI ai,
            IBattleGenerator battleGenerator);
        bool isEffectOnSingleTarget();
        bool isEffectOnEnemies();
    }
}
