/*
 * One entry of the level-up unlock list. Setting unlockName translates the key into the label
 * through a GUILocalized component on the same object; setIcon picks a sprite by item type, using
 * the unlock icon for Unlock and any other type, and keeps the current sprite when the icon image
 * or the chosen sprite is missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.LevelUp {
  public class Unlock : MonoBehaviour {
    [SerializeField]
    private Text _unlockName;
    [SerializeField]
    private Image _unlockIcon;
    [SerializeField]
    private Sprite _iconUnlock;
    [SerializeField]
    private Sprite _iconShip;
    [SerializeField]
    private Sprite _iconRestore;
    [SerializeField]
    private Sprite _iconChat;

    public string unlockName {
      set {
        GetComponent<GUILocalized>().translate(_unlockName, value);
      }
    }

    void Awake() {
      _unlockName.color = GUIConstant.ColorAttention;
    }

    public void setIcon(UnlockItemInfo unlockItemInfo) {
      if (_unlockIcon != null) {
        Sprite iconToSelect;
        switch (unlockItemInfo.type) {
          case UnlockItemInfo.ListItemTypes.Ship:
            iconToSelect = _iconShip;
            break;
          case UnlockItemInfo.ListItemTypes.Restore:
            iconToSelect = _iconRestore;
            break;
          case UnlockItemInfo.ListItemTypes.Chat:
            iconToSelect = _iconChat;
            break;
          default:
            iconToSelect = _iconUnlock;
            break;
        }

        if (iconToSelect != null) {
          _unlockIcon.sprite = iconToSelect;
        }
      }
    }
  }
}
