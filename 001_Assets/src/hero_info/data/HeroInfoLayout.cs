/*
 * Lists hero info layouts; hero is the default value 0.
 */
namespace GameGUI.Windows.HeroInfo
{
    public enum HeroInfoLayout
    {
        hero,
        gear,
        gems,
        skillbooks
    }
}
