/*
 * Lists hero collection tabs; Mercs is the default value 0.
 */
namespace GameGUI.Windows.HeroCollection
{
    public enum Tabs
    {
        Mercs,
        Collected,
        Locked
    }
}
