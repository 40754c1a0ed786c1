/*
 * Dialog for entering a new clan name and paying for the change. The currentName setter fills the
 * field and records the starting name. Update polls the input every frame and unlocks the pay
 * button only for a real change. A successful payment check raises onNameChange with the entered
 * text and hides the window.
 */
using System;
using Game.Auxiliary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GameGUI.Windows
{
    public class ChangeNameWindow : GUIDialog
    {
        public event Action<string> onNameChange;

        [SerializeField]
        GUILocalized _guiLocalized;
        [SerializeField]
        InputField _clanNameInput;
        [SerializeField]
        TextMeshProUGUI _descText;

        [SerializeField]
        PayElement _changeName;
        [SerializeField]
        Button _changeNameBtn;
        [SerializeField]
        Image _activeBtnImage;
        [SerializeField]
        Button _cancel;
        [SerializeField]
        Button _back;

        bool _isNameChange;
        string _startName;

        /// <summary>
        /// Sets the input text and the baseline that Update compares against, so the button stays
        /// locked until the user edits the name.
        /// </summary>
        public string currentName
        {
            set
            {
                _clanNameInput.text = value;
                _startName = value;
            }
        }

        public RecompenseHelper price
        {
            set { _changeName.required = value; }
        }

        public string descriptionLoc
        {
            set { _guiLocalized.translate(value, _descText); }
        }

        protected override void Awake()
        {
            base.Awake();
            // Loading turns on for every successful check. The event fires and the window hides
            // only when Update has marked the name as changed.
            _changeName.onClickedCheckSuccess += () =>
            {
                loadingActive = true;

                if (onNameChange != null && _isNameChange)
                {
                    onNameChange(_clanNameInput.text);
                    hide();
                }
            };

            // A failed check hides the window. A store state change shows it again.
            _changeName.onClickedCheckFailed += () =>
            {
                gameObject.SetActive(false);
            };

            _changeName.onStoreChangeState += () =>
            {
                gameObject.SetActive(true);
            };

            // Existing listeners are cleared first, so repeated Awake calls cannot stack duplicate
            // close handlers.
            _cancel.onClick.RemoveAllListeners();
            _cancel.onClick.AddListener(closeClick);
            _back.onClick.RemoveAllListeners();
            _back.onClick.AddListener(closeClick);
        }

        /// <summary>
        /// A name counts as changed only when it differs from the start name and is not blank.
        /// Example: "  " trims to length 0 and keeps the button locked.
        /// </summary>
        public void Update()
        {
            var currentName = _clanNameInput.text;
            if (_startName != currentName &&
                currentName.Trim().Length != 0 &&
                !string.IsNullOrEmpty(currentName))
            {
                _isNameChange = true;
                _changeNameBtn.enabled = true;
                _activeBtnImage.sprite = GUIConstant.ButtonAction;
            }
            else
            {
                _changeNameBtn.enabled = false;
                _isNameChange = false;
                _activeBtnImage.sprite = GUIConstant.ButtonLocked;
            }
        }

        public override void show()
        {
            base.show();
            _clanNameInput.selectionFocusPosition = 0;
        }

        void closeClick()
        {
            hide();
        }
    }
}
