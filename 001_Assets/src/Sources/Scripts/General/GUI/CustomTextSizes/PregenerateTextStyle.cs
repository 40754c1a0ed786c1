/*
 * Applies the text styles listed in the inspector when the object wakes. Legacy UI Text gets one
 * of five fonts and an optional size, and a 3D TextMeshPro component gets an optional size and a
 * font style. The fonts are loaded once from Resources into static fields shared by every
 * instance. toFont then maps the CustomFont enum onto those fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace GameGUI
{
    public class PregenerateTextStyle : MonoBehaviour
    {
        [SerializeField]
        private List<CustomGUITextStyle> _customTextItems;

        /// <summary>
        /// Static, so the fonts stay loaded across scenes and instances once set.
        /// </summary>
        private static Font _semibold;
        private static Font _extra;
        private static Font _regularItalic;
        private static Font _semiboldItalic;
        private static Font _bold;

        private void Awake()
        {
            singleInstance(ref _semibold, "GUI/Fonts/PN-Condensed-Semibold");
            singleInstance(ref _extra, "GUI/Fonts/PN-Extra-Condensed-Semibold");
            singleInstance(ref _regularItalic, "GUI/Fonts/PN-Condensed-Regular-Italic");
            singleInstance(ref _semiboldItalic, "GUI/Fonts/PN-Condensed-Semibold-Italic");
            singleInstance(ref _bold, "GUI/Fonts/PN-Condensed-Bold");
            
            // Items are applied in list order. If an exception is thrown for one item, the items
            // after it are skipped.
            foreach (var customTextItem in _customTextItems)
            {
                Text textItem = customTextItem.target.GetComponent<UnityEngine.UI.Text>();
                if (textItem != null)
                {
                    textItem.font = toFont(customTextItem.font);
                    // The enum is used as its integer value, and zero means the existing size is
                    // kept.
                    if ((int) customTextItem.fontSize != 0)
                    {
                        textItem.fontSize = (int) customTextItem.fontSize;
                    }
                }
                else
                {
                    // Only TMPro.TextMeshPro is checked here, not TextMeshProUGUI, and this branch
                    // never changes the font.
                    var textMeshPro = customTextItem.target.GetComponent<TMPro.TextMeshPro>();
                    if (textMeshPro != null)
                    {
                        if ((int) customTextItem.fontSize != 0)
                        {
                            textMeshPro.fontSize = (int) customTextItem.fontSize;
                        }

                        switch (customTextItem.fontStyle)
                        {
                            case CustomFontStyle.Normal:
                                textMeshPro.fontStyle = FontStyles.Normal;
                                break;
                            case CustomFontStyle.SmallCaps:
                                textMeshPro.fontStyle = FontStyles.SmallCaps;
                                break;
                            case CustomFontStyle.AllCaps:
                                textMeshPro.fontStyle = FontStyles.UpperCase;
                                break;
                            default:
                                // Any style outside the three handled values throws and aborts
                                // Awake.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resources.Load returns null when no asset exists at the path, so a missing font stays
        /// null and is retried on the next Awake.
        /// </summary>
        private static void singleInstance(ref Font instance, string path)
        {
            if (instance == null)
            {
                instance = Resources.Load<Font>(path);
            }
        }

        /// <summary>
        /// Returns the cached font for each enum value, which is null if its load failed. Unmapped
        /// values throw.
        /// </summary>
        private static Font toFont(CustomFont customFont)
        {
            switch (customFont)
            {
                case CustomFont.CondensedSemibold:
                    return _semibold;
                case CustomFont.ExtraSemibold:
                    return _extra;
                case CustomFont.RegularItalic:
                    return _regularItalic;
                case CustomFont.SemiboldItalic:
                    return _semiboldItalic;
                case CustomFont.CondensedBold:
                    return _bold;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// One inspector entry: the GameObject to style and the font, size and style to apply to it.
    /// </summary>
    [Serializable]
    public class CustomGUITextStyle
    {
        public GameObject target;
        public CustomFont font;
        public CustomFontSize fontSize;
        public CustomFontStyle fontStyle;
    }
}
