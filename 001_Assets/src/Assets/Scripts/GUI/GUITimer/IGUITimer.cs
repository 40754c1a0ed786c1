/*
 * Creates update timers from settings and removes them by their text field, with one overload for
 * a Text field and one for a TextMeshProUGUI field.
 */
using TMPro;
using UnityEngine.UI;

namespace GameGUI {
    public interface IGUITimer {
        void createUpdateTimer(GUITimerSettings settings);
        void tryRemoveTimer(Text textField);
        void tryRemoveTimer(TextMeshProUGUI textField);
    }
}
