/*
 * Extension methods that read or set the text and color of either a legacy UI Text or a
 * TextMeshProUGUI through one Component-typed call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.UniversalText
{
    public static class UniversalText
    {
        public static void color(this Component text, Color value)
        {
            // A null component fails both casts, so the setters do nothing for it.
            Text oldText = text as Text;
            if (oldText != null)
            {
                oldText.color = value;
                return;
            }
            TextMeshProUGUI newText = text as TextMeshProUGUI;
            if (newText != null)
            {
                newText.color = value;
                return;
            }
        }

        /// <summary>
        /// Returns null for any component that is neither text type, while the two setters silently
        /// ignore such components.
        /// </summary>
        public static string text(this Component text)
        {
            Text oldText = text as Text;
            if (oldText != null)
            {
                return oldText.text;
            }
            TextMeshProUGUI newText = text as TextMeshProUGUI;
            if (newText != null)
            {
                return newText.text;
            }
            return null;
        }

        public static void text(this Component text, string value)
        {
            Text oldText = text as Text;
            if (oldText != null)
            {
                oldText.text = value;
                return;
            }
            TextMeshProUGUI newText = text as TextMeshProUGUI;
            if (newText != null)
            {
                newText.text = value;
                return;
            }
        }
    }
}
