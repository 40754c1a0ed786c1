/*
 * Lists the four modes that IBattleEndWindow.setButtons accepts; Continue is the default value 0.
 */
namespace GameGUI.Windows
{
    public enum BattleEndMode
    {
        Continue,
        Retry,
        NextBattle,
        Claim
    }
}
