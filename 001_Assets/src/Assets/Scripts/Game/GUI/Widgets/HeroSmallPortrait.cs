/*
 * A small hero badge made of an avatar sprite, a rarity-coloured frame, level text and a row of
 * enhancement pips. Awake registers the level text and every pip with the button on the same
 * object.
 */
using Data.GameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class HeroSmallPortrait : GUIView
    {
        [SerializeField] private Image _image;
        [SerializeField] private Image _frame;
        [SerializeField] private Image[] _enhancementImages;
        [SerializeField] private Sprite[] _enhanceSprites;
        [SerializeField] private Text _levelText;

        protected override void Awake()
        {
            base.Awake();

            var button = GetComponent<ButtonExtended>();
            button.addTargetGraphic(_levelText);
            for (var i = 0; i < _enhancementImages.Length; i++)
            {
                button.addTargetGraphic(_enhancementImages[i]);
            }
        }

        public string imageName { set { _image.sprite = GUIConstant.getAvatar(value); } }

        public void setLevel(int level)
        {
            _levelText.text = level.ToString();
        }

        /// <summary>
        /// Shows the first enhanceLevel pips, so level 2 with four images shows pips 0 and 1. The
        /// sprite is indexed by the rarity's enum value, and it is only swapped when enhanceLevel
        /// is positive.
        /// </summary>
        public void setEnhancement(int enhanceLevel, GOHeroRarity rarity)
        {
            for (var i = 0; i < _enhancementImages.Length; i++)
            {
                _enhancementImages[i].gameObject.SetActive(i < enhanceLevel);

                if (enhanceLevel > 0)
                {
                    _enhancementImages[i].sprite = _enhanceSprites[(int)rarity];
                }
            }
        }

        public void setRarity(GOHeroRarity rarity)
        {
            _frame.color = GUIConstant.settings.rarityColors(rarity).rarityBackColor;
        }
    }
}
