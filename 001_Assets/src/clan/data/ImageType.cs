/*
 * Lists clan image parts, a background and an emblem, each with a color entry; Background is the
 * default 0.
 */
namespace GameGUI.Windows.Clan
{
    public enum ImageType
    {
        Background,
        BackColor,
        Emblem,
        EmblemColor
    }
}
