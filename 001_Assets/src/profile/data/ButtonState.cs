/*
 * Lists profile button states used by setPrivateChatButtonState and setOpenShipButtonState;
 * Invisible is the default value 0.
 */
using Data.GameObjects;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Profile
{
    public enum ButtonState
    {
        Invisible,
        Avalible,
        Unavalible,
        Blocked
    }
}
