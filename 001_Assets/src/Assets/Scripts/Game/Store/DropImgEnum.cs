/*
 * Two drop image kinds, Heroes at 0 and Avatars at 1.
 */
namespace Game.Store {
    public enum DropImgEnum {
        Heroes,
        Avatars,
    }
}
