/*
 * A context menu entry whose button raises onContextItemClick when the entry is unlocked. When it
 * is locked, the button instead shows the stored lock reason as a tooltip at the label. Locking
 * dims the label and icon to a shared muted colour. Unlocking restores a white label and the icon
 * colour set in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
    public class ContextMenuItem: MonoBehaviour
    {
        #region members

        public Text label;
        [SerializeField] private Color iconColor = Color.white;
        [SerializeField] private Image icon;
        [SerializeField] private Button btn;

        private bool _isLocked;
        private string _lockedReason;
        #endregion

        #region events

        public event Action onContextItemClick;

        #endregion

        #region Unity methods

        public void Start() {
            // Listeners already on the button are dropped first, so after Start this handler is
            // the one the script has attached.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => {
                // With no subscribers, a click does nothing at all, not even the tooltip for a
                // locked entry.
                if (onContextItemClick != null)
                {
                    if (!_isLocked)
                    {
                       onContextItemClick();
                       return;
                    }
                    Tooltip.show(_lockedReason, label.transform);
                }
            });
        }

        #endregion

        #region API methods

        public void lockContextMenu(string lockReason)
        {
            label.color = GUIConstant.ColorPaltry;
            icon.color = GUIConstant.ColorPaltry;
            _isLocked = true;
            _lockedReason = lockReason;
        }

        public void unlockContextMenu()
        {
            label.color = Color.white;
            icon.color = iconColor;
            // The lock reason is left in place; it is only read again after the next
            // lockContextMenu overwrites it.
            _isLocked = false;
        }

        #endregion

    }
}
