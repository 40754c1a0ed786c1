/*
 * Declares the battle AI, set up with a chance-based random source, battle parameters and an
 * ability factory. It picks a hero with a special, an ability of a type, an enemy target and a
 * tactic index.
 */
namespace Game.Battle.Generator {
    using Data.GameObjects;



    public interface IBattleGeneratorAI {
        void init(RandomWithChance random, IBattleParameters parameters, HeroAbilityFactory abilityFactory);
        void shutdown();
        GOHero getHeroWithSpecial(GOHero[] heroes, GOHero[] enemies);
        GOHeroAbility getHeroAbility(GOHero hero, AbilityType abilityType);
        void setNextEnemy(GOHero enemy);
        GOHero getEnemy(GOHero attacker, GOHero[] enemies, bool isRandomChoise = false);
        void setAttackProbability(float newValue);
        int getTactic(int tacticsCount, bool isPlayer);
    }
}
