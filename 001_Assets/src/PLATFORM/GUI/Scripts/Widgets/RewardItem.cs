/*
 * Shows one reward. init stores its identity, sets the sprite and sibling position, picks one
 * background or none, hides the tier, special image and done mark, and binds the button to the
 * tooltip. showValue builds the quantity text from the stored main value and an optional addition.
 * Changing the amount through update or changing additionalTextColor redraws it. The tooltip is
 * keyed by itemId, or by the reward type name when itemId is null.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Auxiliary;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    // Одна награда в RewardPanel: иконка, количество, тир, фон; по нажатию - подсказка о награде
    public class RewardItem : MonoBehaviour
    {
        public enum Visual
        {
            Default,
            Primary,
            Secondary,
            Custom,
        }

        public enum Background
        {
            None,
            Default,
            Inventory,
        }

        public Image image;
        [SerializeField] private Text _text;
        [SerializeField] private Image _background;
        [SerializeField] private Image _inventoryBackground;
        [SerializeField] private Image _frame;
        [SerializeField] private Text _tier;
        [SerializeField] private Image _specialImage;
        [SerializeField] private GameObject _done;
        [SerializeField] private Button _button;

        /// <summary>
        /// Publicly settable, unlike itemId. It also serves as the tooltip key when itemId is null.
        /// </summary>
        public Recompense type { get; set; }
        public string itemId { get; private set; }
        public string tierId { get; private set; }
        public Visual visual { get; private set; }
        public Tooltip.Type tooltipType { get; private set; }

        public string text
        {
            get { return _text.text; }
            set { _text.text = value; }
        }

        public RectTransform textRect { get { return _text.rectTransform; } }

        /// <summary>
        /// Stays null until update runs. Until then showValue does nothing, and the prefab's text
        /// remains.
        /// </summary>
        private string _value;
        private string _additional;
        /// <summary>
        /// Null means the addition is written without color markup, so it takes the text's own
        /// color.
        /// </summary>
        private Color? _additionalTextColor;

        // цвет добавки " +N" в тексте количества
        public Color additionalTextColor
        {
            get { return _additionalTextColor ?? _text.color; }
            set
            {
                _additionalTextColor = value;
                showValue();
            }
        }

        public void init(Sprite sprite, int siblingIndex, string itemId, string tierId, Tooltip.Type tooltipType, Visual visual, Background background)
        {
            this.itemId = itemId;
            this.tierId = tierId;
            this.tooltipType = tooltipType;
            this.visual = visual;

            // A null sprite keeps whatever the image already shows.
            if (sprite != null)
                image.sprite = sprite;

            transform.SetSiblingIndex(siblingIndex);

            // Background.None hides both backgrounds.
            if (_background != null)
                _background.gameObject.SetActive(background == Background.Default);
            if (_inventoryBackground != null)
                _inventoryBackground.gameObject.SetActive(background == Background.Inventory);
            if (_tier != null)
                _tier.gameObject.SetActive(false);
            if (_specialImage != null)
                _specialImage.gameObject.SetActive(false);
            if (_done != null)
                _done.SetActive(false);

            if (_button != null)
            {
                // Listeners are cleared first so a reused item does not stack tooltip handlers.
                // This also removes any other click listeners.
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(showTooltip);
            }
        }

        // количество по формату (format - с {0}), с добавкой additional, если она есть
        public void update(int value, string format, int additional)
        {
            // A non-empty format must contain {0}. Value 5 with format "x{0}" shows "x" followed
            // by the formatted 5.
            string shown = GUIUtils.formatNumber(value);
            update(string.IsNullOrEmpty(format) ? shown : string.Format(format, shown), additional);
        }

        public void update(string value, int additional)
        {
            _value = value;
            // Zero means no addition. Any other value becomes " +" followed by the formatted
            // number, appended after the main value.
            _additional = additional != 0 ? " +" + GUIUtils.formatNumber(additional) : null;
            showValue();
        }

        private void showValue()
        {
            if (_value == null)
                return;
            if (_additional == null)
                text = _value;
            else
                text = _value + (_additionalTextColor.HasValue ? GUIUtils.colorize(_additional, GUIUtils.colorToHex(_additionalTextColor.Value)) : _additional);
        }

        public void showTier(int tier)
        {
            _tier.gameObject.SetActive(true);
            _tier.text = tier.ToString();
        }

        // возможные тиры: "1-3" или один
        public void showTier(IEnumerable<int> tiers)
        {
            // Sorted so the range runs from low to high. {3, 1, 2} shows "1-3", the duplicates {2,
            // 2} show "2-2", and an empty set leaves the tier as it was.
            var list = tiers.OrderBy(t => t).ToList();
            if (list.Count == 0)
                return;

            _tier.gameObject.SetActive(true);
            _tier.text = list.Count == 1 ? list[0].ToString() : list[0] + "-" + list[list.Count - 1];
        }

        public void updateBackgroundFrame(Sprite frame)
        {
            _frame.sprite = frame;
            // A null frame hides the frame image.
            _frame.gameObject.SetActive(frame != null);
        }

        public void showSpetialGearUpImage(Sprite sprite)
        {
            _specialImage.sprite = sprite;
            _specialImage.gameObject.SetActive(true);
        }

        public void setDone(bool isDone)
        {
            _done.SetActive(isDone);
        }

        private void showTooltip()
        {
            // The tooltip is anchored to this item's transform.
            Tooltip.show(new Tooltip.Settings(tooltipType, itemId ?? type.ToString(), gameObject), transform);
        }
    }
}
