namespace Game.Battle
{
    /// <summary>
    /// Ход без выбора цели игроком: тот же шаг модели, что и в ActionBattleState.
    /// </summary>
    public class NeutralBattleState : ActionBattleState
    {
        public NeutralBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }
    }
}
