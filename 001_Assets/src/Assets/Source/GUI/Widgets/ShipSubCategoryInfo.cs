/*
 * Fills a ship info card with a localized description, one row per tech-tree buff, and background,
 * ship and scheme sprites. Buff rows are clones of a template item placed under the template's
 * parent. init clears earlier clones first, so the card can be refilled for another ship.
 */
using System.Collections.Generic;
using Data;
using Game;
using Game.Store;
using Game.TechTree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets {
  public class ShipSubCategoryInfo : MonoBehaviour {

    [SerializeField]
    private TextMeshProUGUI _description;
    
    [SerializeField]
    private ShipBuffItem _shipBuffItem;

    [SerializeField]
    private Image _back;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Image _scheme;
    
    private const string CabinDescLoc = "dialog/shop/ship/{0}/description";

    private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
    private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

    private List<ShipBuffItem> _buffs = new List<ShipBuffItem>();
    /// <summary>
    /// Example: ship_id "s1" reads the key "dialog/shop/ship/s1/description" and loads the sprites
    /// "s1" and "s1_scheme" from the "Shop" bundle.
    /// </summary>
    public void init(Dictionary<string, TechTreeBuff> buffs, string ship_id) {
      Clear();

      _description.text = _localization.instance.localizedOrKey(
        string.Format(CabinDescLoc, ship_id));

      foreach (var buffIdAndLevel in buffs) {
        var copyItem = Instantiate(_shipBuffItem.gameObject, _shipBuffItem.transform.parent);
        copyItem.transform.localScale = Vector3.one;
        // The template may be inactive, so each clone is activated explicitly.
        copyItem.SetActive(true);
        var item = copyItem.GetComponent<ShipBuffItem>();
        item.init(buffIdAndLevel.Key, buffIdAndLevel.Value.min_level, buffIdAndLevel.Value.max_level);
        _buffs.Add(item);
      }

      _back.sprite = _resourceManager.instance.getBundledSprite("Shop/Ships", "Ship_2");

      _image.sprite = _resourceManager.instance.getBundledSprite("Shop", ship_id);
      _scheme.sprite = _resourceManager.instance.getBundledSprite("Shop", ship_id + "_scheme");
    }

    /// <summary>
    /// Destroys only the clones tracked in _buffs and never the template itself.
    /// </summary>
    public void Clear() {
      foreach (var buff in _buffs) {
        Destroy(buff.gameObject);
      }
      _buffs.Clear();
    }
  }
}
