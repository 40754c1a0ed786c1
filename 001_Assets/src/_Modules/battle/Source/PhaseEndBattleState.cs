using Data.GameObjects;

namespace Game.Battle
{
    /// <summary>
    /// Переход к следующей волне врагов: снова стартовая сцена героев игрока.
    /// </summary>
    public class PhaseEndBattleState : AlliesPresentBattleState
    {
        public PhaseEndBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }
    }
}
