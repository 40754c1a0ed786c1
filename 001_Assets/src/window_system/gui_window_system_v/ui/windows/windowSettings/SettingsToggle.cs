/*
 * A settings row that moves to the next of a fixed list of values on each press. init sets up the
 * base row, keeps the ToogleParameters, shows the starting value and binds the button. Each press
 * advances currentIndex, wrapping at values.Length, refreshes the label and passes the new index
 * to onChanged. A value's label is looked up with the key "name/value".
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    /// <summary>
    /// Настройка-переключатель: нажатие переводит на следующее значение по кругу ("off"/"on", уровни качества...).
    /// </summary>
    public class SettingsToggle : SettingsItem
    {
        public class ToogleParameters : Parameters
        {
            public readonly string[] values;
            public readonly int currentIndex;
            public readonly Action<int> onChanged;

            /// <summary>
            /// Calls the base constructor with no groupKey, so a toggle's groupKey is always null.
            /// </summary>
            public ToogleParameters(string name, string description, string[] values, int currentIndex, Action<int> onChanged)
                : base(name, description)
            {
                this.values = values;
                this.currentIndex = currentIndex;
                this.onChanged = onChanged;
            }
        }

        [SerializeField] private Button _switch;
        [SerializeField] private Text _value;

        private ToogleParameters _parameters;

        public int currentIndex { get; private set; }

        public void init(ToogleParameters parameters)
        {
            base.init(parameters);
            _parameters = parameters;
            currentIndex = parameters.currentIndex;
            showValue();

            // Clearing first means that a repeated init leaves one listener, so a press still
            // advances by one value.
            _switch.onClick.RemoveAllListeners();
            _switch.onClick.AddListener(switchNext);
        }

        private void switchNext()
        {
            // Wraps to the first value after the last: with three values, index 2 goes to 0.
            currentIndex = (currentIndex + 1) % _parameters.values.Length;
            showValue();
            // The callback is invoked without a null check, so onChanged must be set.
            _parameters.onChanged(currentIndex);
        }

        private void showValue()
        {
            // With name "sound" and value "off", the key is "sound/off" under dialog/settings.
            _value.text = localized(_parameters.name + "/" + _parameters.values[currentIndex]);
        }
    }
}
