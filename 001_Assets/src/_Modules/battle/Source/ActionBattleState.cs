/*
 * Plays one regular turn: the model generates the step, the query asks for the step's action in
 * the Action and Consequence categories together with its heroes, and after playback the generator
 * ends the turn before the next state is chosen.
 */
using System.Collections.Generic;
using Data.Battle;
using Game.Sequences;

namespace Game.Battle
{
    /// <summary>
    /// Обычный ход: модель генерирует шаг, играется сцена его действия.
    /// </summary>
    public class ActionBattleState : BattleState
    {
        public ActionBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        public override BattleStep getNextStep()
        {
            // Each call generates a fresh step from the model rather than returning a stored one;
            // DodgeBattleState replaces this with the current step.
            return _battleModel.generateNextBattleStep();
        }

        public override SequenceQuery getSequenceQuery(BattleStep step)
        {
            // specialName is set only for special steps and is null otherwise.
            var query = new SequenceQuery
            {
                actions = new List<SequenceType> { step.ActionType },
                categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Action, CutsceneSequenceCategory.Consequence },
                specialName = step.isSpecial ? step.SpecialName : null,
                arena = _battleController.currentArena
            };
            FillQueryWithHeroes(step, query);
            return query;
        }

        // шаг сыгран: ход переходит к следующему герою очереди (как в автобое BattleGenerator.getBattleResult)
        public override BattleStateType getNextState()
        {
            // turnEnd runs first so that BattleStateHelper chooses the next state from the model
            // after the turn has passed on.
            _battleModel.battleGenerator.turnEnd();
            return BattleStateHelper.getBattleState(_battleModel);
        }
    }
}
