/*
 * Buff row in a ship card: the buff's icon and its localized name with the minimum and maximum
 * levels filled in.
 */
using Data;
using Game.TechTree;
using GameGUI.Windows.TechTree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store {
  public class ShipBuffItem : MonoBehaviour {
    [SerializeField]
    private Image buffImage;
    [SerializeField]
    private TextMeshProUGUI buffName;

    private const string BaffsLoc = "dialog/shop/ship/cabins/{0}";

    protected readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
    
    public void init(string buffId, int min_lvl, int max_lvl) {
      // Example: buff "b" reads the key "dialog/shop/ship/cabins/b", and the text's {0} and {1}
      // receive min_lvl and max_lvl.
      buffName.text = string.Format(_localization.instance.localizedOrKey(string.Format(BaffsLoc, buffId)), min_lvl, max_lvl);
      buffImage.sprite = BuffIconHelper.getSprite(buffId);
    }
  }
}
