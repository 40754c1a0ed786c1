/*
 * Shows an item's stats as rows cloned from a hidden template row, one per attribute present, or
 * shows a skill name row instead. Each update call destroys the previous clones before building
 * new ones. asHorizontal switches the layout, turns rows white and prefixes values with "+".
 */
using System;
using Game.Gear;
using System.Collections.Generic;
using Data;
using GameGUI;
using GameGUI.Windows.HeroInfo;
using JetBrains.Annotations;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// ReSharper disable InconsistentNaming

namespace GameGUI.Windows.Gear {
    public class GearStats : MonoBehaviour {
        [SerializeField] private HeroStat _attributePrefab;
        [SerializeField] private GameObject _skillGo;
        [SerializeField] private TextMeshProUGUI _skillName;
        private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        [SerializeField] private Sprite[] _statSprites;

        private bool _horizontal;

        /// <summary>
        /// The last row created by addAttribute; update(string) hides only this one.
        /// </summary>
        [CanBeNull] private HeroStat _currentItem;

        /// <summary>
        /// The template stays hidden; the visible rows are its duplicates.
        /// </summary>
        void Awake() {
            _attributePrefab.gameObject.SetActive(false);
        }

        public static GearStats prefab() {
            return Resources.Load<GearStats>("GUI/Widgets/GearItemStats");
        }

        /// <summary>
        /// The grid is removed immediately so the horizontal group can be added to the same object
        /// at once.
        /// </summary>
        public void asHorizontal() {
            DestroyImmediate(GetComponent<GridLayoutGroup>());
            gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 20;
            _horizontal = true;
        }

        /// <summary>
        /// Keeps the template and skill rows, then adds rows in enum order and hides the skill row.
        /// </summary>
        public void update(List<ItemAttribute> attributes, float heroCrit) {
            var attributeParent = _attributePrefab.transform.parent;
            foreach (Transform child in attributeParent) {
                if (child != _attributePrefab.transform && child != _skillGo.transform) {
                    child.disableDestroy();
                }
            }
            foreach (var param in Common.Utils.getEnumValues<ItemAttribute.Param>()) {
                addAttribute(attributes, param, heroCrit);
            }
            _skillGo.SetActive(false);
        }
        public void update(string skill) {
            _skillGo.SetActive(true);
            _skillName.text = _localization.instance.localizedOrKey("hero/ability", skill, "name");
            if (_currentItem != null) {
                _currentItem.gameObject.SetActive(false);
            }
        }

        private void addAttribute(List<ItemAttribute> attributes, ItemAttribute.Param param, float heroCrit) {
            // The sprite is chosen by a name containing "icons_" plus the param name.
            var paramSprite = Common.Utils.find(_statSprites, item => item.name.Contains("icons_" + param));

            var attribute =
                    attributes != null ? attributes.Find(item => item.param == param) : null;

            if (attribute != null) {
                _currentItem = GUIUtils.dupe(_attributePrefab);

                // Crit is shown as a percentage even when its attribute type is not percent.
                bool crit_percent = (param == ItemAttribute.Param.crit) || (attribute.type == ItemAttribute.AttributeType.percent);

                var color = _horizontal ? Color.white : GUIConstant.ColorInfo;
                _currentItem.init(color, color, Color.white, paramSprite, crit_percent);

                var val = attribute.value;

                _currentItem.showStat(val);
                if (_horizontal) {
                    _currentItem.value.text = string.Format("+{0}", _currentItem.value.text);
                }
                _currentItem.attachPopup(toStatName(param));
                _currentItem.hideCompare();

                _currentItem.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Only d, hp and crit map to stat names; any other param that has an attribute throws when
        /// its row is built.
        /// </summary>
        private static string toStatName(ItemAttribute.Param param) {
            switch (param) {
                case ItemAttribute.Param.d: {
                    return "BaseDamage";
                }
                case ItemAttribute.Param.hp: {
                    return "BaseMaxHealth";
                }
                case ItemAttribute.Param.crit: {
                    return "BaseCritChance";
                }
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
