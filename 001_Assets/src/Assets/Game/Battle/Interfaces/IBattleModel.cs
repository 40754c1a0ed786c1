/*
 * Declares the battle model that owns one battle's state. init takes flow parameters, settings,
 * the generator, a result holder, autobattle flags, a modifier, a hero-turn limit, per-side buff
 * dictionaries, the player's heroes and enemy packs. initBattle and startNextBattleSegment then
 * run segments, generateNextBattleStep and its QTE variant produce steps, and battleFinish records
 * the end.
 */
namespace Game.Battle {
    using System.Collections.Generic;


    using Data.Battle;
    using Data.GameObjects;
    using Generator;



    public interface IBattleModel {
        void init(
            BattleFlowParameters parameters,
            BattleSettings battleSettings,
            IBattleGenerator battleGenerator,
            BattleResult result,
            bool isAutobattle,
            bool isPauseAutoBattleButtonAvailable,
            string modifier,
            int heroTurnsLimit,
            Dictionary<string, float> playerBuffs,
            Dictionary<string, float> enemiesBuff,
            GOHero[] heroes,
            HeroesPack[] enemies);
        void initBattle();
        void startNextBattleSegment();
        void generateBattle();
        /// <summary>
        /// isWin is bool? both here and on the property, so a finish can be recorded with no true
        /// or false outcome, as with a Suspend reason.
        /// </summary>
        void battleFinish(bool? isWin, BattleReason reason);
        BattleStep generateNextBattleStep();
        BattleStep generateNextBattleStepWithQTE(float result);
        bool isFatality();
        IBattleGenerator battleGenerator { get; }
        BattleStep currentStep { get; }
        IBattleParameters battleParameters { get; }
        bool isHardMode { get; }
        bool? isWin { get; set; }
        bool isBattleSegmentComplete { get; }
        bool isBattleComplete { get; }
        int prevPoisonedHeroId { get; }
        string modifier { get; }
        int heroTurnsLimit { get; }

        bool isPlayerHero(int heroId);

        void useAbility(int heroId);

        BattleTacticExtension[] getTactics();
        void setTactic(int id);
        BattleTacticExtension getCurrentTactic();

        void shutdown();
        
        string battleArena { get; }
        string generalBattleId { get; }
        string particularBattleId { get; }
        
        bool isAutoBattle { get; }
        bool isPauseAutoBattleButtonAvailable { get; }
        
        GOHero getHero(int heroId);
        GOHero[] getHeroes();
        GOHero[] getHeroesForWeight();
        GOHero[] getHeroes(HeroSide side);
        List<int> getLastEnemiesSet();
        int getHeroIndex(GOHero hero);
        int getKilledSet();
        int getCurrentSet();
    }
}
