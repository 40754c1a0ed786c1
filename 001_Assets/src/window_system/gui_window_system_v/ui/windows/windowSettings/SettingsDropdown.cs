/*
 * Fills a dropdown with the values localized under groupKey + "/" + value, selects currentIndex
 * and forwards later selections to onChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    /// <summary>
    /// Настройка-список (язык): значения локализуются в группе groupKey.
    /// </summary>
    public class SettingsDropdown : SettingsItem
    {
        public class DropdownParameters : Parameters
        {
            public readonly string[] values;
            public readonly int currentIndex;
            public readonly Action<int> onChanged;

            public DropdownParameters(string name, string description, string groupKey, string[] values, int currentIndex, Action<int> onChanged)
                : base(name, description, groupKey)
            {
                this.values = values;
                this.currentIndex = currentIndex;
                this.onChanged = onChanged;
            }
        }

        [SerializeField] private Dropdown _dropdown;

        public void init(DropdownParameters parameters)
        {
            base.init(parameters);

            // The old listener is removed before the options and value change, and the new one is
            // added last. Setting up the dropdown therefore reports nothing to either the previous
            // or the new handler.
            _dropdown.onValueChanged.RemoveAllListeners();
            _dropdown.ClearOptions();
            _dropdown.AddOptions(parameters.values.Select(value => localized(parameters.groupKey + "/" + value)).ToList());
            // A negative index is clamped to 0; e.g. -1 selects the first value.
            _dropdown.value = Math.Max(0, parameters.currentIndex);
            _dropdown.onValueChanged.AddListener(index => parameters.onChanged(index));
        }
    }
}
