/*
 * Widens a price row's layout element on Start so that the price text and its currency image both
 * fit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    internal class MultipleCurrencyContainer : MonoBehaviour
    {
        private const int imgWeight = 96;

        private const int space = 10;
        public Text priceText;
        public Image priceImage;
        public LayoutElement layoutElement;

        public void Start()
        {
            if (layoutElement != null)
            {
                // Adds 86 (96 minus 10), so price text 40 wide gives 126.
                layoutElement.preferredWidth = priceText.preferredWidth + (imgWeight - space);
            }
        }
    }
}
