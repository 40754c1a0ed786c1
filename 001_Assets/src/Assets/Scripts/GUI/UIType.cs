/*
 * Kinds of GUI asset, one of which is passed to an IGUILoader.load overload; Dialog is 0.
 */
namespace GameGUI {
    public enum UIType {
        Dialog,
        Panel,
        Widget
    }
}
