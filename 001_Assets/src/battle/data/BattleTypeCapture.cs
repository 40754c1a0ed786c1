namespace GameGUI.Windows
{
    public enum BattleTypeCapture
    {
        battle,
        capture,
        replay
    }
}
