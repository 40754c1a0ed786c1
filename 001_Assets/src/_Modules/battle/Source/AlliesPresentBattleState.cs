/*
 * Builds the opening step, in which the player heroes returned by getStepHeroes take the Attacker
 * role, and asks for the Start category on the current arena. BattleStateHelper then picks the
 * following state from the model.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using Game.Sequences;

namespace Game.Battle
{
    /// <summary>
    /// Начало боя: стартовая сцена с живыми героями игрока.
    /// </summary>
    public class AlliesPresentBattleState : BattleState
    {
        public AlliesPresentBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        public override BattleStep getNextStep()
        {
            return new BattleStep { Heroes = getStepHeroes(HeroSide.Player, HeroRole.Attacker, true).ToArray() };
        }

        public override SequenceQuery getSequenceQuery(BattleStep step)
        {
            // The step is not used here; unlike an action query, no action types, special name or
            // heroes are added.
            return new SequenceQuery
            {
                categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Start },
                arena = _battleController.currentArena
            };
        }

        public override BattleStateType getNextState()
        {
            return BattleStateHelper.getBattleState(_battleModel);
        }
    }
}
