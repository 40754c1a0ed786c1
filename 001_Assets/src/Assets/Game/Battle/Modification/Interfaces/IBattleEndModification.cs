/*
 * Checks whether a battle model has ended as a nullable bool, and whether a step's heroes would
 * end the battle.
 */
namespace Game.Battle.Modification {
    using System.Collections.Generic;

    using Data.Battle;
    using Data.GameObjects;



    public interface IBattleEndModification {
        bool? isBattleEndAndWinResult(IBattleModel battleModel);

        bool isBattleWillEnd(
            List<GOHero> allHeroes,
            BattleStepHero[] stepHeroes);
    }
}
