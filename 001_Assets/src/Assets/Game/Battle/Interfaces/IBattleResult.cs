/*
 * Describes a battle outcome: heroes before and after, a win flag, killed enemies as ints,
 * progress, main and additional rewards, and extended params. It also holds tournament, building
 * and boss results; these and battleType are settable.
 */
namespace Game.Battle {
    using System.Collections.Generic;

    using Auxiliary;

    using Data.GameObjects;
    using Game.Mission;



    public interface IBattleResult {
        BattleType battleType { get; set; }
        List<PlayerHero> heroesBeforeBattle { get; }
        List<PlayerHero> heroesAfterBattle { get; }
        bool isWin { get; }
        int[] killedEnemies { get; }
        ProgressRelative progress { get; }
        RecompenseHelper rewards { get; }
        RecompenseHelper rewardsAdditional { get; }

        TournamentResult tournamentResult { get; set; }
        BuildingResult buildingResult { get; set; }
        BossResult bossResult { get; set; }
        BattleResultExtendedParams extended_params { get; }
    }
}
