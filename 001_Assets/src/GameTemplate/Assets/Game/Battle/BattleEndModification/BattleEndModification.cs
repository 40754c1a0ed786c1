/*
 * Abstract base for battle-end rules: subclasses decide whether a battle has ended and its result,
 * or will end, working from the battle model stored at construction.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;

namespace Game.Battle.Modification
{
    public abstract class BattleEndModification : IBattleEndModification
    {
        protected IBattleModel _battleModel;
        public abstract bool? isBattleEndAndWinResult();
        /// <summary>
        /// Ignores its argument and defers to the parameterless overload, so results always reflect
        /// the constructor's model.
        /// </summary>
        public bool? isBattleEndAndWinResult(IBattleModel battleModel) { return isBattleEndAndWinResult(); }
        public abstract bool isBattleWillEnd(List<GOHero> allHeroes, BattleStepHero[] stepHeroes);
        public BattleEndModification(IBattleModel battleModel)
        {
            _battleModel = battleModel;
        }
    }
}
