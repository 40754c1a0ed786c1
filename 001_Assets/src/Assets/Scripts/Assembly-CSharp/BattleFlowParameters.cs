namespace Game.Battle
{
    /// <summary>
    /// Какие шаги боя показывать: окна превью и подготовки, стартовая и финальная сцены, возврат на прежний экран.
    /// </summary>
    public class BattleFlowParameters
    {
        public string battleArena;

        public bool isPreviewWindowAvailable = true;
        public bool isPrepareWindowAvailable = true;
        public bool isEnemyHeroesInPreviewAvailable = true;
        public bool isShowStartSequence = true;
        public bool isShowEndSequence = true;
        public bool isReturnOnPreviousScreen = true;
        public bool isReplayButtonAvailable = true;
        public bool isOpenDialogsModal;

        public bool isRageEnabled = true;
        public bool isPassiveAbilitiesAvailable = true;
    }
}
