/*
 * Font choices with explicit values spaced by ten, from 0 to 40, leaving gaps between members.
 */
namespace GameGUI {
    public enum CustomFont {
        CondensedSemibold = 0,
        ExtraSemibold = 10,
        RegularItalic = 20,
        SemiboldItalic = 30,
        CondensedBold = 40
    }
}
