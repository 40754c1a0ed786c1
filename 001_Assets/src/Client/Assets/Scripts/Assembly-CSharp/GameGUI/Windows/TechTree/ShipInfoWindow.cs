/*
 * Shows a ship's name in an editable field, with a button that opens the ship store, and reports
 * rename attempts through tryChangeName. Awake wires the close and store buttons and grabs the
 * field's on-screen keyboard whenever the text changes. Update polls that keyboard each frame. It
 * raises tryChangeName while the keyboard has finished with text, the field is focused and the
 * text differs from a non-empty stored name. When the field loses focus with different text,
 * Update puts the stored name back, so a rename only sticks once a caller passes the new name to
 * changeShipName.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Windows.Chat;
using GameGUI.Notification;
using Game;

namespace GameGUI.Windows.TechTree
{
    public class ShipInfoWindow : GameplayWindow
    {
        public event Action  onCloseButton;
        public event Action<string>  tryChangeName;

        public const int centerScreen = -470;
        public const string ShipNameLoc = "dialog/shop/item/{0}/name";

        [SerializeField]
        private Button _buyAnotherShip;
        [SerializeField]
        private CustomInputField _newShipNameField;
        [SerializeField]
        private GameObject _shipNameEfitIcon;
        [SerializeField]
        private Currency _currency;

        private bool btnClose;

        private string _shipName;

        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private TouchScreenKeyboard _keyboard;

        public override UIMode uiMode
        {
            get { return UIMode.Ship; }
        }

        protected override void Awake()
        {
            base.Awake();

            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(() =>
            {
                // onCloseButton is called without a null check, so a listener must be subscribed
                // before the close button is clicked; ShipUpgrade notifications are removed after
                // it.
                onCloseButton();
                TheGame.ioc.getClass<IGUINotificationAggregator>().removeNotifications(NotificationType.ShipUpgrade);
             });

            _buyAnotherShip.onClick.RemoveAllListeners();
            _buyAnotherShip.onClick.AddListener(openShop);

            _newShipNameField.onValueChanged.AddListener(getKeyboard);
        }

        public void Update()
        {
            // A non-empty _shipName is required, so nothing is raised before changeShipName has
            // set a name.
            if (_keyboard != null && _keyboard.done && !_keyboard.wasCanceled && !String.IsNullOrEmpty(_keyboard.text) && _newShipNameField.isFocused && _shipName != _newShipNameField.text && !String.IsNullOrEmpty(_shipName))
            {
                if (tryChangeName != null)
                    tryChangeName(_newShipNameField.text);
            }
            else if (!_newShipNameField.isFocused && _shipName != _newShipNameField.text)
            {
                // An unfocused field whose text differs has its edit discarded by restoring the
                // stored name.
                _newShipNameField.text = _shipName;
            }
        }

        public void setLocked(bool isLocked)
        {
            _newShipNameField.interactable = !isLocked;
            _shipNameEfitIcon.SetActive(!isLocked);
            _currency.gameObject.SetActive(!isLocked);
        }

        public void changeShipName(string name, bool isLoc = true)
        {
            _shipName = name;

            // With isLoc the argument is a shop item id, e.g. "frigate" builds the key
            // "dialog/shop/item/frigate/name", and the lookup's result replaces the raw name.
            if (isLoc)
            {
                var shipNameKey = String.Format(ShipNameLoc, name);
                _shipName = _localization.instance.localizedOrKey(shipNameKey);
            }

            _newShipNameField.text = _shipName;
        }

        public void changeShopVisible(bool isVisible)
        {
            _buyAnotherShip.gameObject.SetActive(isVisible);
        }

        private void openShop()
        {
            Game.Store.StoreHelper.showStore(Game.Store.ProductCategory.ship);
        }

        private void getKeyboard(string text)
        {
            // Refreshing on every value change keeps _keyboard pointing at the keyboard the field
            // currently uses, which Update polls.
            _keyboard = _newShipNameField.getkeyBoard();
        }
    }
}
