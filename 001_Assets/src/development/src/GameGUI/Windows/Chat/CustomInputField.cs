/*
 * Subclasses Unity's InputField only to expose its protected touch-screen keyboard, m_Keyboard,
 * through getkeyBoard.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI.Windows.Chat
{
    public class CustomInputField : InputField
    {
        public CustomInputField() { }

        public TouchScreenKeyboard getkeyBoard()
        {
            return m_Keyboard;
        }

    } // public class CustomInputField
} // namespace GameGUI.Windows.Chat
