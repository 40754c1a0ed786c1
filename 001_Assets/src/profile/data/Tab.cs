/*
 * Lists profile tabs; General is the default value 0.
 */
namespace GameGUI.Windows.Profile
{
    public enum Tab
    {
        General,
        PvE,
        PvP,
        Clan,
        Defenders_Ship
    }
}
