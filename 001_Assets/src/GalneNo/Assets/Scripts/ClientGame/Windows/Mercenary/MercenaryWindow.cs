/*
 * Base dialog for mercenary windows with two counters, each with a tooltip button. It also records
 * whether the hiring limit has been reached. Subclasses can override Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary {
    public class MercenaryWindow : GUIDialog{

        [SerializeField] private Text _rentNum;
        [SerializeField] private Text _hireNum;

        [SerializeField] private Button _renutNumButton;
        [SerializeField] private Button _hireNumButton;

        public bool isHireLimit { get; private set; }
        private bool changeCurrencySubInd;

        public virtual void Start() {
	        if (_renutNumButton != null) {
                _renutNumButton.onClick.RemoveAllListeners();
                _renutNumButton.onClick.AddListener(() => {
                    Tooltip.show("mercenaries_limit", _renutNumButton);
                });
            }
            if (_hireNumButton != null) {
                _hireNumButton.onClick.RemoveAllListeners();
                _hireNumButton.onClick.AddListener(()=> {
                    Tooltip.show("mercenaries_limit_rent", _hireNumButton);
                });
            }
        }

        /// <summary>
        /// The flag makes this run only on the first LateUpdate, which moves both buttons to the
        /// front of their sibling order once.
        /// </summary>
        private void LateUpdate() {
            if (changeCurrencySubInd) {
                return;
            }

            changeCurrencySubInd = true;
            
            if (_renutNumButton != null) {
                _renutNumButton.transform.SetAsFirstSibling();
            }

            if (_hireNumButton != null) {
                _hireNumButton.transform.SetAsFirstSibling();
            }
        }
        /// <summary>
        /// Shows cur/max, for example 3/5, and the text turns red once cur reaches max.
        /// </summary>
        public void setRentNum(int cur, int max) {
            _hireNum.text = cur + "/" + max;
            if (cur >= max) {
                _hireNum.color = Color.red;
            }
        }

        /// <summary>
        /// isHireLimit becomes true when cur is at or above max; for example, 3/3 sets it and turns
        /// the text red.
        /// </summary>
        public void setHireNum(int cur, int max) {
            isHireLimit = false;
            _rentNum.text = cur + "/" + max;
            if (cur >= max) {
                isHireLimit = true;
                _rentNum.color = Color.red;
            }
        }
    }
}
