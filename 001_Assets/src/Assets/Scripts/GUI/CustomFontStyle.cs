/*
 * Text styles valued 0, 10 and 20, with Normal as the zero default.
 */
namespace GameGUI {
    public enum CustomFontStyle {
        Normal = 0,
        SmallCaps = 10,
        AllCaps = 20
    }
}
