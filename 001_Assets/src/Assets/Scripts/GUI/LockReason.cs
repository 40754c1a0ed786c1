/*
 * Reasons passed to ILockableView.lockMe, with implicit values 0 to 2.
 */
namespace GameGUI {
    public enum LockReason {
        Requirement,
        Temporary,
        Error
    } 
}
