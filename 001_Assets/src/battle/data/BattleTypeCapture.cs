namespace GameGUI.Windows
{
    /// <summary>
    /// Passed to IBattlePrepareView.setBattleButtonText and
    /// IPvPBuildingView.changeFightButtonTitle.
    /// </summary>
    public enum BattleTypeCapture
    {
        battle,
        capture,
        replay,
        // надпись кнопки боя за PvP-здание: без гарнизона / с гарнизоном
        FREE,
        DEFAULT
    }
}
