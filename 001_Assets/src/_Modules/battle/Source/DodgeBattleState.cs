using Data.Battle;

namespace Game.Battle
{
    /// <summary>
    /// Уклонение от свободной атаки: продолжается текущий шаг модели (шаг уже посчитан).
    /// </summary>
    public class DodgeBattleState : ActionBattleState
    {
        public DodgeBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        public override BattleStep getNextStep()
        {
            return _battleModel.currentStep;
        }
    }
}
