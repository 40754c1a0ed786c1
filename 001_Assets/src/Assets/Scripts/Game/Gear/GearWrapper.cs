/*
 * Holds one gear item's identity (general id, tier and the combined inventory id) together with
 * its data, template, craft price and UI state such as slot, status and counts. The tier
 * properties look up the template's tier table using the tier number as a string key.
 */
using Game.Auxiliary;
using Game.Gear;
using Data.GameObjects;
using Game.Inventory;

namespace GameGUI.Windows.Gear {
  public class GearWrapper {
    public readonly string id;
    public int tier;
    public readonly string inventoryId;

    public GearData data;
    public GearTemplate template;
    public RecompenseHelper craftPrice;
    public float heroCritChance;

    public int slot;
    public GearStatus status;
    public int count;
    public int required;

    public GearWrapper(GearData data) : this(data.item_id, data.tier) { this.data = data; }

    public GearWrapper(string inventoryId) {
      id = Inventory.GeneralId(inventoryId);
      tier = int.Parse(Inventory.TierId(inventoryId));
      this.inventoryId = inventoryId;
    }

    public GearWrapper(string itemId, int tierId) {
      id = itemId;
      tier = tierId;
      // The inventory id joins id and tier with a colon, so item "x" at tier 2 gives "x:2".
      inventoryId = $"{id}:{tier}";
    }

    public TierData templateTier { get { return template != null && template.tier != null ? template.tier[tier.ToString()] : null; } }
    /// <summary>
    /// Returns null once tier is not below the number of template tiers; otherwise it reads key
    /// tier+1, so tier 2 with three entries reads "3".
    /// </summary>
    public TierData templateNextTier { get { return template != null && template.tier != null && template.tier.Count > tier ? template.tier[(tier + 1).ToString()] : null; } }

    public bool craftable { get { return templateTier != null? templateTier.craft != null : false; } }

    public override string ToString() { return $"[GearWrapper: id={id}, slot={slot}, status={status}]"; }
  }
}
