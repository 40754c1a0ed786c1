/*
 * Lists three stash states; normal is the default value 0.
 */
namespace GameGUI.Windows.Clan
{
    public enum StashState
    {
        normal,
        filled,
        empty
    }
}
