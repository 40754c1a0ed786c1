/*
 * Shows one reward icon with a count, loading the sprite from the Shop bundle. Inventory rewards
 * use the first item's key as the sprite and show "x" plus the summed amounts only when the sum
 * exceeds one. Currency always uses the gold_pack_1 sprite and shows the count when it is
 * positive.
 */
using Platform;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventRewardItem : GUIView
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private TMPro.TextMeshProUGUI _count;

        protected LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

        public void setInventory(Dictionary<string, int> inventory)
        {
            int count = inventory.Sum(e => e.Value);
            // First throws on an empty dictionary, so callers must pass at least one entry.
            string name = inventory.First().Key;
            setInfo(name, count, count > 1, "x{0}");
        }
        
        public void setCurrency(int count)
        {
            setInfo("gold_pack_1", count, count > 0);
        }

        private void setInfo(string spriteName, int count, bool showCount, string counsStr = "{0}")
        {
            _count.text = string.Format(counsStr, count);
            // The count's parent object is hidden rather than the text, so its backing graphic
            // disappears with it.
            _count.transform.parent.gameObject.SetActive(showCount);
            _image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", spriteName);
        }
    }
}
