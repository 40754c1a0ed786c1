/*
 * Declares the battle step generator. It is set up through init with battle parameters, the battle
 * model, end-of-battle checks, a chance-based random source, rage and passive-ability flags and a
 * modifier string, and shutdown is its counterpart. Heroes are added, ordered with
 * initialSortHeroes and then advanced turn by turn through getNextStep, getStepResult and turnEnd.
 * Its events report special turns, rage, turn order, attacks and extra damage to listeners.
 */
namespace Game.Battle.Generator {
    using System;
    using System.Collections.Generic;

    using Data.Battle;
    using Data.GameObjects;
    using Modification;

    using Random = Game.Auxiliary.IRandom;


    public interface IBattleGenerator {
        event Action<int, bool> onCreateSpecialTurn;
        event Action<bool, float, string> onRageChanged;
        event Action onHeroesOrderChange;
        event Action onHeroesTurnsCountChanged;
        event Action<BattleStep> onPreAttack;
        event Action<BattleStep> onPostAttack;
        event Action<int, Damage> onAdditionalDamage;
        event Action<string, string> onExtraCounter;

        float attackProbability { get; }
        int prevPoisonedHeroId { get; }
        IModification modification { get; }
        float dmg { get; }
        float dmg_taken { get; }
        float heal { get; }
        int getTurnId { get; }
        int heroesTurnsCount { get; }

        void init(
            IBattleParameters battleParams,
            IBattleModel battleModel,
            List<IBattleEndModification> battleEndModifications,
            RandomWithChance rnd,
            bool isUseRage,
            bool isUsePassiveAbilities,
            string modifier);
        void shutdown();
        void prepareNewBattleSegment();
        void addHero(GOHero hero);

        void removeAllHeroes();
        void insertHeroTurn(int position, HeroTurnMeta turnMeta);
        void initialSortHeroes();
        BattleStep getNextStep();
        /// <summary>
        /// getStepResult takes a float outcome, the same kind of float that
        /// IBattleModel.generateNextBattleStepWithQTE and the controller's onGestureComplete carry,
        /// and returns the step that follows from it.
        /// </summary>
        BattleStep getStepResult(float result);

        bool getBattleResult();
        void turnEnd();
        void updateBuffs();
        HeroTurnMeta[] getTurnOrder();
        void setNextEnemy(GOHero enemy);
        void useRage(int heroId);
        float getPlayerRage();
        string getPlayerRageDescription();
        void addRageToSide(HeroSide side, float rageValue);
        void activateHeroAbility(int heroId, HeroSide side);
        void setAttackProbability(float newValue);
        void setFatality(bool fatality);

        int getAITactic(int tacticsCount, bool isPlayer);
        BattleStep tryFatality();

        /// <summary>
        /// This takes only the heroes of a candidate step, while
        /// IBattleEndModification.isBattleWillEnd also takes the full hero list.
        /// </summary>
        bool isBattleWillEnd(BattleStepHero[] heroes);
    }

}
