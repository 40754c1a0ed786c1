/*
 * Gameplay window type that holds one stat button reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class BossWindow : GameplayWindow
    {
        public Button statButton;
    }
}
