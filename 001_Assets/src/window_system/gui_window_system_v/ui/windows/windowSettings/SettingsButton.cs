/*
 * Shows one settings entry as a button. After the base init it sets the button sprite from style
 * and the label localized under name + "/" + locKey. It then binds a single click handler that
 * calls onPress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    /// <summary>
    /// Настройка-кнопка (вход в Google Play Games): вид кнопки и её надпись задаёт презентер.
    /// </summary>
    public class SettingsButton : SettingsItem
    {
        public class ButtonParameters : Parameters
        {
            public readonly Sprite style;
            public readonly string locKey;
            public readonly Action onPress;

            public ButtonParameters(string name, string description, string groupKey, Sprite style, string locKey, Action onPress)
                : base(name, description, groupKey)
            {
                this.style = style;
                this.locKey = locKey;
                this.onPress = onPress;
            }
        }

        [SerializeField] private Button _button;
        [SerializeField] private Image _buttonImage;
        [SerializeField] private Text _buttonText;

        public void init(ButtonParameters parameters)
        {
            base.init(parameters);

            _buttonImage.sprite = parameters.style;
            _buttonText.text = localized(parameters.name + "/" + parameters.locKey);

            // Listeners are cleared first, so re-initialising the item leaves only the latest
            // handler.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => parameters.onPress());
        }
    }
}
