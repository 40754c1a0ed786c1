/*
 * Holds the computed view state of one event card: a lock status, the turn limit and turns used,
 * and whether the fight button shows, plus flags derived from the status.
 */
namespace GameGUI.Windows.TreasureHunt {
    public class TreasureHuntEventElementViewInfo {
        public enum LockStatus { None, AlreadyChoosed, Requarements, TurnsLimit, IsDone }
        public LockStatus lockStatus;
        public int max_turn_count;
        public int turn_count;
        public bool isFightButtonActive;

        public bool isDone {
            get {
                return lockStatus == LockStatus.IsDone;
            }
        }

        public bool isTurnsOut {
            get {
                return lockStatus == LockStatus.TurnsLimit;
            }
        }

        /// <summary>
        /// Returns a locale key only for AlreadyChoosed and Requarements; every other status yields
        /// null, which leaves the card unlocked.
        /// </summary>
        public string getToolTip() {
            switch (lockStatus) {
            case LockStatus.AlreadyChoosed:
                    return "th_select_already_choosed";  
            case LockStatus.Requarements:
                    return "th_select_requarements";
            default:
                    break;
            }
            return null;
        }
    }
}
