/*
 * View of the settings window. Each show call clones a prefab row under _content and initializes
 * it with parameters cast to that row type's subclass, so rows appear in the order of the calls.
 * Parameters of the wrong subclass make the cast throw. The footer is hidden in Awake, and
 * showFooter moves it to the end of its parent's children and shows it. The apply button raises
 * onApply, and the user agreement is shown or hidden on its own through setUserAgrVisible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    /// <summary>
    /// Окно настроек: строки (переключатели, списки, кнопки) в порядке, в каком их показывает SettingsWindowPresenter,
    /// подвал со ссылкой на пользовательское соглашение и кнопка "применить".
    /// </summary>
    public class SettingsWindow : GUIDialog, ISettingsWindow
    {
        [SerializeField] private RectTransform _content;
        [SerializeField] private SettingsToggle _togglePrefab;
        [SerializeField] private SettingsDropdown _dropdownPrefab;
        [SerializeField] private SettingsButton _buttonPrefab;
        [SerializeField] private GameObject _footer;
        [SerializeField] private GameObject _userAgreement;
        [SerializeField] private Button _applyButton;

        public event Action onApply;

        protected override void Awake()
        {
            base.Awake();

            _footer.SetActive(false);
            // The null check runs at click time, so a press with no subscriber does nothing.
            _applyButton.onClick.AddListener(() =>
            {
                if (onApply != null)
                {
                    onApply();
                }
            });
        }

        public void showToggle(SettingsItem.Parameters parameters)
        {
            // Throws InvalidCastException unless parameters is a SettingsToggle.ToogleParameters;
            // the button and dropdown rows below need their own subclasses in the same way.
            _togglePrefab.gameObject.InstantiateInParent<SettingsToggle>(_content).init((SettingsToggle.ToogleParameters)parameters);
        }

        public void showButton(SettingsItem.Parameters parameters)
        {
            _buttonPrefab.gameObject.InstantiateInParent<SettingsButton>(_content).init((SettingsButton.ButtonParameters)parameters);
        }

        public void showDropdown(SettingsItem.Parameters parameters)
        {
            _dropdownPrefab.gameObject.InstantiateInParent<SettingsDropdown>(_content).init((SettingsDropdown.DropdownParameters)parameters);
        }

        // Подвал идёт после всех строк
        public void showFooter()
        {
            _footer.transform.SetAsLastSibling();
            _footer.SetActive(true);
        }

        public void setUserAgrVisible(bool visible)
        {
            _userAgreement.SetActive(visible);
        }
    }
}
