/*
 * A card cell that shows a hero's chance of dropping in an event, with a portrait, frame colour,
 * rarity icon, card count and percentage. initDefault shows an unknown placeholder; init fills the
 * cell from EventCardProbabilityData, colours the percentage by threshold, and falls back to the
 * placeholder look when the hero name is empty.
 */
using System.Linq;
using Data.GameObjects;
using Game;
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
using TMPro;

namespace GameGUI.Windows.Events
{
    public class EventCardProbabilityData
    {
        public string heroName;
        public string small_portrait;
        public GOHeroRarity rarity;
        public float prob;
        public int num;
    }

    public class EventCardProbability : MonoBehaviour
    {
        private const string HighProbability = "#309a04";
        private const string MediumProbability = "#ffb70c";

        [SerializeField]
        private Image _frame;
        [SerializeField]
        private Image _portrait;
        [SerializeField]
        private Image _rarity;
        [SerializeField]
        private TextMeshProUGUI _cardsNum;
        [SerializeField]
        private TextMeshProUGUI _probability;
        /// <summary>
        /// The first entry is the placeholder rarity icon; the others are looked up by a sprite
        /// name equal to the lowercased rarity.
        /// </summary>
        [SerializeField]
        private Sprite[] _icons;

        public void initDefault()
        {
            _probability.color = Color.white;
            _rarity.sprite = _icons[0];
            _cardsNum.text = string.Empty;
            _probability.text = "?";
            _portrait.sprite = GUIConstant.getAvatar("ava_missing_1");
            _frame.color = Color.gray;
        }

        public void init(EventCardProbabilityData data)
        {
            // prob is a fraction, so 0.25 is shown as "25%".
            _probability.text = data.prob * 100 + "%";

            // Example thresholds: 0.1 stays white, 0.3 uses the medium colour, and 0.5 or more
            // uses the high colour.
            if (data.prob < 0.15f)
            {
                _probability.color = Color.white;
            }

            if (data.prob >= 0.15f && data.prob < 0.5f)
            {
                _probability.color = GUIUtils.hexToColor(MediumProbability);
            }

            if (data.prob >= 0.5f)
            {
                _probability.color = GUIUtils.hexToColor(HighProbability);
            }

            // An empty name gives the placeholder visuals, but the percentage set above is still
            // shown.
            if (string.IsNullOrEmpty(data.heroName))
            {
                _rarity.sprite = _icons[0];
                _portrait.sprite = GUIConstant.getAvatar("ava_missing_1");
                _frame.color = Color.gray;
                _cardsNum.text = string.Empty;
            }
            else
            {
                _portrait.sprite = GUIConstant.getAvatar(data.small_portrait);
                var bonus = BonusesHelper.getCardBonus(data.rarity.ToString());
                // FirstOrDefault yields null when no icon name matches, which leaves the image
                // without a sprite.
                _rarity.sprite = _icons.FirstOrDefault(x => x.name == data.rarity.ToString().ToLower());
                _frame.color = GUIConstant.settings.rarityColors(data.rarity).rarityBackColor;
                // The shown count is the base count plus the rarity's card bonus; for example num
                // 3 with a bonus of 1 shows "4".
                _cardsNum.text = (data.num + bonus).ToString();
            }
        }
    }
}
