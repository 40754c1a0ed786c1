using UnityEngine;

namespace GameGUI.Windows.Chat
{
    /// <summary>
    /// Экранная клавиатура поля ввода сообщения чата; закрывается вместе с окном чата.
    /// </summary>
    public class CustomKeyboard : MonoBehaviour
    {
        [SerializeField] private CustomInputField _input;

        // Убрать клавиатуру, не отправляя набранное
        public void closeSend()
        {
            var keyboard = _input.getkeyBoard();
            if (keyboard != null)
            {
                keyboard.active = false;
            }
            gameObject.SetActive(false);
        }
    }
}
