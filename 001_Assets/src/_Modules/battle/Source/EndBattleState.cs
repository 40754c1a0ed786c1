/*
 * Builds the final step and cutscene query from the model's win result: the winning side's heroes
 * take the Attacker role and the losing side's heroes the Dead role, and the query names only the
 * win or loss category. category is virtual so the looping subclass can swap it, and the next
 * state is always EndLoop.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using Game.Sequences;

namespace Game.Battle
{
    /// <summary>
    /// Конец боя: сцена победы или поражения; победители - атакующие, павшие проигравшие - Dead.
    /// </summary>
    public class EndBattleState : BattleState
    {
        public EndBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        protected bool isWin
        {
            // Only a result equal to true counts as a win; any other value takes the loss branch
            // for both the sides and the category.
            get { return _battleModel.isWin == true; }
        }

        public override BattleStep getNextStep()
        {
            HeroSide winner = isWin ? HeroSide.Player : HeroSide.Enemy;
            HeroSide loser = isWin ? HeroSide.Enemy : HeroSide.Player;
            var heroes = getStepHeroes(winner, HeroRole.Attacker, true);
            // Winners come first in the step's hero array, followed by the losers.
            heroes.AddRange(getStepHeroes(loser, HeroRole.Dead, false));
            return new BattleStep { Heroes = heroes.ToArray() };
        }

        protected virtual CutsceneSequenceCategory category
        {
            get { return isWin ? CutsceneSequenceCategory.EndWin : CutsceneSequenceCategory.EndLoss; }
        }

        public override SequenceQuery getSequenceQuery(BattleStep step)
        {
            return new SequenceQuery
            {
                categories = new List<CutsceneSequenceCategory> { category },
                arena = _battleController.currentArena
            };
        }

        public override BattleStateType getNextState()
        {
            return BattleStateType.EndLoop;
        }
    }
}
