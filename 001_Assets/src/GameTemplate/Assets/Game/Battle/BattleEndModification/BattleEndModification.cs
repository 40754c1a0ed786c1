namespace Game.Battle.Modification
{
    public abstract class BattleEndModification : IBattleEndModification
    {
        protected IBattleModel _battleModel;
        public abstract bool? isBattleEndAndWinResult();
        public BattleEndModification(IBattleModel battleModel)
        {
            _battleModel = battleModel;
        }
    }
}
