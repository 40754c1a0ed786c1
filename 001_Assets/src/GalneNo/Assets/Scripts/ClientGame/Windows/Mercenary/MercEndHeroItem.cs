/*
 * Shows one hero row of the end-of-event list: name, portrait, fights as left/all, and gold. It
 * can expand to show one holder row per person in its data. Holder rows are cloned from
 * _holderItem only when more are needed and are reused after that. Expanding and collapsing also
 * change the layout element's minimum height so the enclosing layout makes room.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Data;
using Data.GameObjects;

namespace GameGUI.Windows.Mercenary {
    public class MercEndHeroItem : MonoBehaviour {

        /// <summary>
        /// HolderHeight is the collapsed row height. Expanding adds one HolderHeight and one Space
        /// gap per person.
        /// </summary>
        public const int HolderHeight = 180;
        public const int Space = 20;

        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private Text _heroName;
        [SerializeField] private HeroSmallPortrait _smallPortrait;
        [SerializeField] private TextMeshProUGUI _fight;
        [SerializeField] private TextMeshProUGUI _reward;
        [SerializeField] private Button _openContext;
        [SerializeField] private GameObject _openContextImg;
        [SerializeField] private MercEndHolderItem _holderItem;

        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        private bool _isOpenContext;

        private List<MercEndHolderItem> holdersItems = new List<MercEndHolderItem>();

        /// <summary>
        /// Set by initItem and read by openContext, so initItem must run before the expand button
        /// is pressed.
        /// </summary>
        private MercEndHeroGO Data;
        private void Start() {
            _openContext.onClick.RemoveAllListeners();
            _openContext.onClick.AddListener(openContext);
        }

        public void initItem(MercEndHeroGO mercHeroGO) {
            Data = mercHeroGO;
            _heroName.text = _localization.instance.localizedOrKey(LocPath.Hero.Name(mercHeroGO.hero.HeroName));
            _smallPortrait.initFrom(mercHeroGO.hero);
            _fight.text = (mercHeroGO.leftFights).ToString() + "/" +  (mercHeroGO.allFights).ToString();
            // The expand button and its arrow are hidden when leftFights is zero, so such rows
            // cannot expand.
            _openContext.gameObject.SetActive(mercHeroGO.leftFights != 0);
            _openContextImg.gameObject.SetActive(mercHeroGO.leftFights != 0);
            gameObject.SetActive(true);
            _reward.text = mercHeroGO.gold.ToString();
        }

        private void openContext() {
            if (_isOpenContext) {
                _isOpenContext = false;
                // The arrow sits at 0 degrees when collapsed and 180 when expanded.
                _openContextImg.transform.localRotation = Quaternion.Euler(0,0,0);
                foreach (MercEndHolderItem item in holdersItems) {
                    item.gameObject.SetActive(false);
                }

                _layoutElement.minHeight = HolderHeight;
            }
            else {
                _isOpenContext = true;
                _openContextImg.transform.localRotation = Quaternion.Euler(0,0,180);
                int needHolders = Data.persons.Count;
                // Only holders beyond those already created are cloned; earlier ones are reused.
                for (int i = holdersItems.Count; i < needHolders; i++) {
                    MercEndHolderItem holder = Instantiate(_holderItem, gameObject.transform);
                    holder.transform.localPosition = Vector3.zero;
                    holder.transform.localScale = Vector3.one;
                    holder.gameObject.SetActive(true);
                    holdersItems.Add(holder);
                }
                for (int i = 0; i < needHolders; i++) {
                    holdersItems[i].initItem(Data.persons[i]);
                    holdersItems[i].transform.parent = gameObject.transform;
                }

                // For example, two persons give 180 * 3 + 20 * 2 = 580, against 180 when
                // collapsed.
                _layoutElement.minHeight = HolderHeight * (needHolders+1) + Space * needHolders;
            }
        }
    }
}
