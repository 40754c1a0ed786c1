using Game.Sequences;

namespace Game.Battle
{
    /// <summary>
    /// После конца боя: зацикленная сцена победы или поражения, пока игрок не закроет итоги.
    /// </summary>
    public class EndBattleStateLoop : EndBattleState
    {
        public EndBattleStateLoop(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        protected override CutsceneSequenceCategory category
        {
            get { return isWin ? CutsceneSequenceCategory.EndWinLoop : CutsceneSequenceCategory.EndLossLoop; }
        }
    }
}
