/*
 * Font sizes whose value equals the number in the member name, so F36 is 36; Preserve is 0 and is
 * the default value.
 */
namespace GameGUI {
    public enum CustomFontSize {
        Preserve = 0,
        F36 = 36,
        F38 = 38,
        F40 = 40,
        F44 = 44,
        F50 = 50,
        F52 = 52,
        F54 = 54,
        F55 = 55,
        F56 = 56,
        F60 = 60,
        F70 = 70,
        F72 = 72,
        F75 = 75,
        F80 = 80
    }
}
