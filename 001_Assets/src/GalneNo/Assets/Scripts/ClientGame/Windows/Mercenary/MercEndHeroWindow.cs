/*
 * Fills the end-of-event info dialog. Each hero in the list is cloned from the row template, and
 * the dialog shows either a claim button or a continue button. The commission label appears only
 * while a claim is still pending. Claiming swaps claim for continue, and continue closes the
 * dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Data.GameObjects;

using Object = UnityEngine.Object;
namespace GameGUI.Windows.Mercenary {
    public class MercEndHeroWindow : GUIDialog{

        [SerializeField] private MercEndHeroItem _mercHeroPref;
        [SerializeField] private TextMeshProUGUI _comission;
        
        [SerializeField] private Text _claimText;
        [SerializeField] private Button _claim;
        [SerializeField] private Button _continue;

        public int rewardNum {
            set {
                _claimText.text = value.ToString();
            }
        }

        public float comissionNum {
            set {
                // The label's current text is used as the format template, so its placeholder
                // receives the value.
                _comission.text = string.Format(_comission.text, value);
            }
        }
        public event System.Action onClaimClick;
        public event System.Action onContinueClick;

        public void initHeroList(List<MercEndHeroGO> heroes, bool haveClaim) {
            foreach (MercEndHeroGO heroGO in heroes) {
                // Each row is cloned beside the template under the template's parent.
                MercEndHeroItem item = Instantiate(_mercHeroPref, _mercHeroPref.transform.parent);
                item.transform.localPosition = Vector3.zero;
                item.transform.localScale = Vector3.one;
                item.initItem(heroGO);
            }


            _claim.gameObject.SetActive(haveClaim);
            _continue.gameObject.SetActive(!haveClaim);
            _comission.gameObject.SetActive(haveClaim);
            // Moving the commission label to the last sibling places it after all hero rows.
            _comission.transform.SetAsLastSibling();
        }
        
        public void Start() {
            _claim.onClick.RemoveAllListeners();
            _claim.onClick.AddListener(() => {
                // With no claim subscriber, the click does nothing and the buttons stay unchanged.
                if (onClaimClick != null) {
                    onClaimClick();
                    _claim.gameObject.SetActive(false);
                    _continue.gameObject.SetActive(true);
                }
            });
            
            _continue.onClick.RemoveAllListeners();
            _continue.onClick.AddListener(() => {
                if (onContinueClick != null) {
                    onContinueClick();
                }
                // Continue closes the dialog whether or not anyone is subscribed.
                close();
            });
        }
    }
}
