/*
 * Popup for choosing a count of steps, one at a time with left and right, up to the hero's
 * available stamina, and paying for them in premium currency. init draws one step image per point
 * of maximum stamina and preselects one step. The required price is the count times the price per
 * step. A successful pay check raises onRentClick with the count and that price.
 */
using System;
using System.Collections.Generic;
using Game.Auxiliary;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary
{
    public class MercSelectHireMessage : MonoBehaviour
    {
        [SerializeField] private Button _left;
        [SerializeField] private Button _right;
        [SerializeField] private Button _back;
        [SerializeField] private Button _cancel;
        [SerializeField] private PayElement _rent;
        [SerializeField] private Image _step;
        [SerializeField] private Color _selectedStep;
        [SerializeField] private Color _availableStep;
        [SerializeField] private Color _unAvailableStep;

        /// <summary>
        /// Currently chosen count, from 1 up to _existFights after init.
        /// </summary>
        private int _maxSeelcted;
        private int _existFights;
        private int _pricePerOne;
        /// <summary>
        /// Step images cloned from the _step template; destroyed and rebuilt on each init.
        /// </summary>
        private List<Image> _steps = new List<Image>();

        public event Action<int, float> onRentClick;
        
        public void Start()
        {
            _left.onClick.RemoveAllListeners();
            _left.onClick.AddListener(() => setSelect(-1));
            
            _right.onClick.RemoveAllListeners();
            _right.onClick.AddListener(() => setSelect(1));
            
            _back.onClick.RemoveAllListeners();
            _back.onClick.AddListener(() => gameObject.SetActive(false));
            
            _cancel.onClick.RemoveAllListeners();
            _cancel.onClick.AddListener(() => gameObject.SetActive(false));

            // Passes the chosen count and the price per step; the int price is widened to the
            // float parameter.
            _rent.onClickedCheckSuccess += (() =>
            {
                if (onRentClick != null)
                {
                    onRentClick(_maxSeelcted, _pricePerOne);
                }
            });
            
            // A failed pay check hides the popup and a store state change shows it again.
            _rent.onClickedCheckFailed += (() => gameObject.SetActive(false));
            _rent.onStoreChangeState += (() => gameObject.SetActive(true));
            
            _step.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the step row: with maxStamina 5 and existStamina 3, five images appear, the
        /// first three in the available colour and the last two unavailable, and then one step is
        /// preselected.
        /// </summary>
        public void init(int price, int maxStamina, int existStamina)
        {
            _pricePerOne = price;
            
            foreach (var img in _steps)
            {
                Destroy(img.gameObject);
            }
            
            _steps.Clear();
            
            for (int i = 0; i < maxStamina; i++)
            {
                var img = Instantiate(_step, _step.transform.parent);
                img.color = i < existStamina ? _availableStep : _unAvailableStep;
                img.gameObject.SetActive(true);
                _steps.Add(img);
            }

            // Reset to 0 so the setSelect(1) below moves to exactly one step; with existStamina 0
            // that call is refused and nothing is selected.
            _maxSeelcted = 0;
            _existFights = existStamina;
            setSelect(1);
        }

        public void closeInternalWarning()
        {
            if (_rent.internalWarning != null) _rent.internalWarning.close();
        }

        /// <summary>
        /// Moves the count by num within 1 to _existFights. Going right colours the added step as
        /// selected; going left returns the dropped step to available. Price 5 with three
        /// available: right from 1 to 2 charges 10, to 3 charges 15, another right is refused; left
        /// from 3 recolours the third step and charges 10.
        /// </summary>
        private void setSelect(int num)
        {
            if(_maxSeelcted <= 1 && num < 0) return;
            if(_maxSeelcted == _existFights && num > 0) return;
            
            _maxSeelcted = _maxSeelcted + num;

            if (num > 0)
            {
                _steps[_maxSeelcted - 1].color = _selectedStep;
                _rent.required = new RecompenseHelper() {premium = _pricePerOne * _maxSeelcted};   
            }
            else
            {
                _steps[_maxSeelcted].color = _availableStep;
                _rent.required = new RecompenseHelper() {premium = _pricePerOne * _maxSeelcted};   
            }
        }
    }
}
