/*
 * Declares LadderTabs and LadderType, used by ILadderWindow; global and Clan are the defaults with
 * value 0.
 */
namespace GameGUI.Windows.Ladder
{
    public enum LadderTabs
    {
        global,
        daily
    }

    public enum LadderType
    {
        Clan,
        Player
    }
}
