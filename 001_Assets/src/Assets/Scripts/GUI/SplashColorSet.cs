/*
 * Named color sets with implicit values 0 to 7; None sits at 4, not 0.
 */
namespace GameGUI {
    public enum SplashColorSet {
        Action,
        Attention,
        AttentionExtra,
        Warning,
        None,
        Bonus,
        Red,
        Green
    }
}
