/*
 * Taunt message categories, with defenders at 0 and pvp_site at 1.
 */
namespace GameGUI.TauntMessage
{
    public enum Category
    {
        defenders,
        pvp_site
    }
}
