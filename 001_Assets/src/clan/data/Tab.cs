/*
 * Lists clan window tabs; this enum is distinct from GameGUI.Windows.Profile.Tab, which shares the
 * name.
 */
namespace GameGUI.Windows.Clan
{
    public enum Tab
    {
        Members,
        Request,
        Candidates,
        Activity,
        Stash
    }
}
