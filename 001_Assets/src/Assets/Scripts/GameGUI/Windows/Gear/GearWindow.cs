/*
 * Dialog for a single gear item that shows its name, description and stats, and either the heroes
 * that can use it or actions for a hero slot (equip, craft, take off, destroy). In inventory and
 * craft modes it lists suitable heroes; in other modes updateStatus decides which buttons appear
 * and may open the recipe tree. The inventory and recipe-tree sub-windows are loaded on first
 * access, and clicks in them come back through internalShow. Once _isEquipping is set, init and
 * show return early. When the model reports an inventory change, the current item is wrapped again
 * and shown.
 */
using System.Collections.Generic;
using Game.Gear;
using Common;
using System.Linq;
using Data;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Inventory;
using GameGUI.ListView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Interfaces.GameGUI;

namespace GameGUI.Windows.Gear {
  public class GearWindow : GUIDialog {
    private const string LogTag = "GearWindow";

    private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
    private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
    private readonly ItemsListViewModel<GOHero> _heroesSuitableModel = new ItemsListViewModel<GOHero>(); 
    private readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();

    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private Transform _gearItemParent;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private Text _descriptionText;
    [SerializeField] private TextMeshProUGUI _heroesTitleText;
    [SerializeField] private ItemsListView _heroesSuitableList;
    [SerializeField] private Button _addGearButton;
    [SerializeField] private PayElement _craftGearButton;
    [SerializeField] private Button _noRequiredItemsButton;
    [SerializeField] private PayElement _takeOffButton;
    [SerializeField] private PayElement _destroyButton;
    [SerializeField] private Button _preCraftBtn;
    [SerializeField] private GameObject _currency;

    private GearItem _gearItem;
    private GearStats _gearStats;
    private GearTreeSubWindow _gearTreeInstance;
    private GearInventorySubWindow _inventoryInstance;
    private GearMode _inventoryMode;
    /// <summary>
    /// Mode saved by openCraftPanel and restored when the craft panel is left.
    /// </summary>
    private GearMode _lastInventoryMode;
    /// <summary>
    /// -1 means the window was not opened from a hero slot; fromHeroSlot tests this.
    /// </summary>
    private int _heroGearSlot = -1;
    private GOInventoryType _inventoryType;
    private bool _isEquipping;
    private GearWrapper _gearWrapper;

    /// <summary>
    /// Any read of this property loads the tree, and using _gearTree inside the getter does not
    /// load it again because _gearTreeInstance is already set.
    /// </summary>
    private GearTreeSubWindow _gearTree {
      get {
        if(_gearTreeInstance == null) {
          _gearTreeInstance = guiLoader.instance.loadDialog<GearTreeSubWindow>(transform);
          _gearTree.onClicked += internalShow;
          _gearTree.gameObject.SetActive(true);
        }
        return _gearTreeInstance;
      }
    }

    private GearInventorySubWindow _inventory {
      get {
        if(_inventoryInstance == null) {
          _inventoryInstance = guiLoader.instance.loadDialog<GearInventorySubWindow>(transform);
          _inventoryInstance.gameObject.SetActive(true);
        }
        return _inventoryInstance;
      }
    }

    public PlayerHero playerHero { get; private set; }

    /// <summary>
    /// The setter always sets the title to "inventory", and updateStatus may overwrite it
    /// afterwards; the hero list and the add button's parent are shown for opposite modes.
    /// </summary>
    public GearMode inventoryMode {
      get { return _inventoryMode; }
      set {
        if(_inventoryType.checkFlag(GOInventoryType.gear_item)) {
          _heroesTitleText.transform.parent.gameObject.SetActive(value == GearMode.inventory);
        }

        _addGearButton.transform.parent.gameObject.SetActive(!(value == GearMode.inventory));
        _heroesSuitableList.gameObject.SetActive(value == GearMode.inventory);

        localization.translate("inventory", _titleText);

        _inventoryMode = value;
      }
    }

    public override UIMode uiMode { get { return playerHero == null ? base.uiMode : UIMode.Background_Labels; } }

    private bool fromHeroSlot { get { return _heroGearSlot != -1; } }

    protected override void Awake() {
      base.Awake();

      _gearItem = GearItem.prefab().dupe();
      _gearItem.defaults(_gearItemParent);
      _gearItem.button.interactable = false;

      _gearStats = GearStats.prefab().dupe().defaults(_gearItemParent.parent) as GearStats;

      // _isEquipping is set before the model call, so show and init, including calls from
      // onGearInventoryChanged, are ignored while the window closes.
      _addGearButton.onClick.AddListener(() => {
        _isEquipping = fromHeroSlot;
        _gearModel.instance.heroAddGear(playerHero.id, _heroGearSlot, _gearItem.type, _gearItem.inventoryId);
        close(true, true);
      });

      _takeOffButton.onClickedCheckSuccess = () => {
        _gearModel.instance.heroExtractGear(playerHero.id, _heroGearSlot, _gearItem.type);
        close(true, true);
      };

      _destroyButton.onClickedCheckSuccess = () => {
        _gearModel.instance.heroDestroyGear(playerHero.id, _heroGearSlot, _gearItem.type);
        close(true, true);
      };

      // When crafting from a hero slot, the button is disabled and the add button hidden until the
      // callback runs. A crafted gear_item is then equipped by invoking the add button, or
      // animated in the tree; other types leave the craft panel and refresh the inventory with the
      // new item selected.
      _craftGearButton.onClickedCheckSuccess = () => {
        _isEquipping = fromHeroSlot;

        if(_isEquipping) {
          _craftGearButton.button.interactable = false;
          _addGearButton.gameObject.SetActive(false);
        }

        _gearModel.instance.gearCraft(_gearWrapper, newItemWrapper => {
          if(_gearWrapper.template.type == GOInventoryType.gear_item) {
            if(_isEquipping) {
              _addGearButton.onClick.Invoke();
            } else {
              _gearTree.showCrafted(_gearWrapper.inventoryId);
            }
          } else {
            if(newItemWrapper != null) {
              backCraftPanel();
              _isEquipping = false;
              inventoryMode = _lastInventoryMode;
              updateInventory(_inventoryType, -1, newItemWrapper);
              _gearWrapper = newItemWrapper;
            }
          }
        });
      };

      // Sorted by whether the hero is locked (Level 0), then rarity, then faction.
      _heroesSuitableModel.sort(compareLockedAndRarityAndFaction);
      _heroesSuitableList.onSetData += (dataObj, go) => {
        GOHero data = (GOHero) dataObj;

        HeroPortrait hp = go.GetComponent<HeroPortrait>();
        hp.disableEpic = true;
        hp.interactable = false;
        hp.initFrom(data);
        hp.toggleAllStats(false);

        // Level-0 heroes get a white tint with alpha 0.
        if(data.Level == 0) {
          hp.colorize(Color.white, 0f);
        }
      };
      _heroesSuitableList.viewModel = _heroesSuitableModel;
      _gearModel.instance.onGearInventoryChanged += onGearInventoryChanged;

      _preCraftBtn.onClick.AddListener(openCraftPanel);
    }

    protected override void OnDestroy() {
      _gearModel.instance.onGearInventoryChanged -= onGearInventoryChanged;
      base.OnDestroy();
    }

    public void init(PlayerHero playerHero) {
      if(_isEquipping) {
        return;
      }

      this.playerHero = playerHero;
    }

    /// <summary>
    /// changeSlot false keeps the current hero slot. canCraftNow can only be true for types other
    /// than gear_item.
    /// </summary>
    public void show(GearWrapper wrapper, bool changeSlot = true) {
      if(_isEquipping) {
        return;
      }

      _gearWrapper = wrapper;

      if(changeSlot) {
        _heroGearSlot = wrapper.slot;
      }

      _gearItem.update(wrapper);


      RecompenseHelper rh = new RecompenseHelper();
      _gearItem.canCraftNow = _gearWrapper.template.type != GOInventoryType.gear_item 
                              && _gearModel.instance.canCraftGems(_gearWrapper, ref rh) ? true : false;

      updateText(wrapper);

      if(inventoryMode == GearMode.inventory) {
        updateSuitableHeroes(wrapper);
      } else if(inventoryMode == GearMode.craft) {
        updateSuitableHeroes(wrapper);
        // The button appears only while a next tier exists: tier 2 of 3 shows it, tier 3 of 3
        // hides it.
        _preCraftBtn.gameObject.SetActive(wrapper.tier < wrapper.template.tier.Count);
      } else {
        updateStatus(wrapper);
      }

      show();
      _log.instance.LogFormat(LogTag, "shown '{0}'", wrapper);
    }

    /// <summary>
    /// Once a hero slot is set it is kept; otherwise the clicked wrapper's slot is adopted.
    /// </summary>
    private void internalShow(GearWrapper wrapper) { show(wrapper, _heroGearSlot == -1); }

    public void showInventory(GOInventoryType gear_type, int slot = -1, GearMode gearMode = GearMode.inventory) {
      _inventoryType = gear_type;
      inventoryMode = gearMode;

      // Removing the handler before adding it keeps a single subscription across repeated calls.
      _inventory.onClicked -= internalShow;
      _inventory.onClicked += internalShow;

      updateInventory(gear_type, slot);
      show();
    }

    private void updateText(GearWrapper wrapper) {
      string id = wrapper.id;
      List<ItemAttribute> attributes = wrapper.templateTier.attributes;
      
      // gear_item names use the bare id; other types append the tier, so id "x" at tier 3 looks up
      // "x_3".
      string nameKey = wrapper.template.type == GOInventoryType.gear_item ? id : id + "_" + wrapper.tier;

      localization.translate(_nameText, nameKey);
      _descriptionText.text = GearHelper.getSpecialDescription(wrapper);
      // The translated name gets the owned count appended, with negative counts shown as 0.
      _nameText.text = $"{_nameText.text} ({System.Math.Max(wrapper.count, 0)})";

      if(_gearStats != null && wrapper.template.type != GOInventoryType.gear_skillbook) {
        _gearStats.update(attributes, wrapper.heroCritChance);
      } else if(_gearStats != null && wrapper.template.type == GOInventoryType.gear_skillbook) {
        _gearStats.update(wrapper.templateTier.skill.First().Key);
      }
    }

 
    /// <summary>
    /// Every wrapper is stamped with the given slot so that show can take the slot from a clicked
    /// item. For skillbooks with a hero set, the list is passed by ref so the model can change it.
    /// </summary>
    private void updateInventory(GOInventoryType gear_type, int slot = -1, GearWrapper selected = null) {
      List<GearWrapper> wrappers = _gearModel.instance.inventory(gear_type);

      foreach(GearWrapper wrapper in wrappers) {
        wrapper.slot = slot;
      }

      if(playerHero != null && gear_type == GOInventoryType.gear_skillbook) {
        _gearModel.instance.excludeExistAbility(ref wrappers, playerHero.goHero);
      }

      _inventory.show(wrappers, gear_type.checkFlag(GOInventoryType.gear_item), selected);
    }

    private void updateStatus(GearWrapper wrapper) {
      if (playerHero == null)
        return;

      // A gear_item passes only at exactly one tier above the hero's gear_level (gear_level 4
      // needs tier 5); other types always pass.
      bool isSameTier = wrapper.tier == playerHero.gear_level + 1 || wrapper.template.type != GOInventoryType.gear_item;
      RecompenseHelper craftPrice = new RecompenseHelper();
      bool hasCraftPrice = (wrapper.status == GearStatus.CraftableNow || wrapper.status == default(GearStatus)) 
                           && _gearModel.instance.canCraftOrHas(wrapper, ref craftPrice, true);

      // This button's state is set first because the craft-button and tree checks below read it.
      _addGearButton.gameObject.SetActive(fromHeroSlot && wrapper.status == GearStatus.Obtained
                                          && isSameTier);

      if(hasCraftPrice && !_addGearButton.gameObject.activeSelf) {
        _craftGearButton.required = craftPrice;
        _craftGearButton.gameObject.SetActive(true);
      } else {
        _craftGearButton.gameObject.SetActive(false);
      }

      if(wrapper.craftable && !_addGearButton.gameObject.activeSelf 
         && wrapper.status != GearStatus.Equipped) {
        _gearTree.show(wrapper);
        localization.translate("craft", _titleText);
      } else {
        localization.translate("equip", _titleText);
      }

      if(wrapper.id != null && wrapper.status == GearStatus.Equipped && wrapper.data.equipped == 1 
        && wrapper.template.type != GOInventoryType.gear_item) {
        _takeOffButton.required = wrapper.template.tier[wrapper.tier.ToString()].extract_price;
        _takeOffButton.gameObject.SetActive(true);

        _destroyButton.required = wrapper.template.tier[wrapper.tier.ToString()].destroy_price;
        _destroyButton.gameObject.SetActive(true);

        _currency.gameObject.SetActive(true);
      } else {
        _takeOffButton.gameObject.SetActive(false);
        _destroyButton.gameObject.SetActive(false);
      }

      // Checking _gearTreeInstance first avoids loading the tree just to read its state; this must
      // come after the craft button and tree are updated.
      _noRequiredItemsButton.gameObject.SetActive(
        _gearTreeInstance != null && _gearTree.gameObject.activeSelf &&
        !_craftGearButton.gameObject.activeSelf
        && wrapper.status != GearStatus.Obtained);

      if(wrapper.template.type != GOInventoryType.gear_item && wrapper.status != GearStatus.Equipped) {
        _preCraftBtn.gameObject.SetActive(wrapper.tier < wrapper.template.tier.Count);
      } else {
        _preCraftBtn.gameObject.SetActive(false);
      }
    }

    private void updateSuitableHeroes(GearWrapper wrapper) {
      List<GOHero> suitableHeroes = _gearModel.instance.suitableHeroes(wrapper);
      _heroesSuitableModel.replace(suitableHeroes);
      _heroesSuitableModel.refresh();
    }

    /// <summary>
    /// Wrappers without data, such as those built from an inventory id string, are ignored.
    /// </summary>
    private void onGearInventoryChanged() {
      if(_gearWrapper == null || _gearWrapper.data == null) {
        return;
      }

      GearWrapper updated = _gearModel.instance.wrapGear(_gearWrapper.data, _heroGearSlot);
      show(updated);
    }

    #region Crafting
    /// <summary>
    /// Switches to recipe mode with the tree showing the next tier, and shows either a priced craft
    /// button or the no-items button.
    /// </summary>
    private void openCraftPanel() {
      _lastInventoryMode = inventoryMode;
      inventoryMode = GearMode.recipe;

      _inventory.gameObject.SetActive(false);

      _gearTree.onBackClick += backCraftPanel;
      _gearTree.showGemsCraft(_gearWrapper);
      _gearTree.gameObject.SetActive(true);

      RecompenseHelper craftPrice = new RecompenseHelper();
      bool canCraftWrapper = _gearModel.instance.canCraftGems(_gearWrapper, ref craftPrice);

      if(canCraftWrapper) {
        _craftGearButton.required = craftPrice;
        _craftGearButton.gameObject.SetActive(true);
      } else {
        _noRequiredItemsButton.gameObject.SetActive(true);
      }

      _preCraftBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// The tree is destroyed so the next access loads a fresh one, which also drops the click
    /// handlers that showGemsCraft added to its target.
    /// </summary>
    private void backCraftPanel() {
      inventoryMode = _lastInventoryMode;
      _inventory.gameObject.SetActive(true);

      if (playerHero != null)
      {
        updateStatus(_gearWrapper);
      }

      _noRequiredItemsButton.gameObject.SetActive(false);
      _craftGearButton.gameObject.SetActive(false);
      _preCraftBtn.gameObject.SetActive(true);

      _gearTree.onBackClick -= backCraftPanel;

      if(_gearTreeInstance != null) {
        DestroyImmediate(_gearTreeInstance.gameObject);
        _gearTreeInstance = null;
      }
    }

    /// <summary>
    /// false sorts before true, so heroes with a level above 0 come before locked ones; ties fall
    /// to rarity and then faction, both ascending.
    /// </summary>
    private static int compareLockedAndRarityAndFaction(GOHero data1, GOHero data2) {
      int compareResult = (data1.Level == 0).CompareTo(data2.Level == 0);

      if(compareResult != 0) {
        return compareResult;
      }

      compareResult = data1.Rarity.CompareTo(data2.Rarity);

      if(compareResult != 0) {
        return compareResult;
      }

      return data1.Faction.CompareTo(data2.Faction);
    }
    #endregion
  }
}
