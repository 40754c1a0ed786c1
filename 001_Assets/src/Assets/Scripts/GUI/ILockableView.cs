/*
 * Contract for a view that can be locked with a text and a LockReason and then unlocked; it also
 * exposes its LockableContainer.
 */
using GameGUI.Other;

namespace GameGUI {
    public interface ILockableView {
        LockableContainer locker { get; }

        void lockMe(string lockedText, LockReason reason);
        void unlockMe();
    }
}
