/*
 * A GUI screen holding controls wired in the inspector for a cheat scene used in editor or
 * platform tests. It has a category dropdown, one layout per CheatCategory, objects enabled when
 * running on platforms, and input fields, dropdowns and a toggle grouped by cheat area. The class
 * keeps only these fields.
 */
using Server;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Service scene for Unity editor or platform tests
/// </summary>
public class ServiceScene : GameGUI.GUIScreen
{
    #region structs
    /// <summary>
    /// Each value is fixed explicitly, so a name keeps its number even if members are reordered.
    /// CheatCategoryLayout.Category stores one of these values to mark which layout belongs to
    /// which category.
    /// </summary>
    public enum CheatCategory
    {
        Regions = 0,
        Resources = 1,
        Heroes = 2,
        Inventory = 3,
        Quests = 4,
        Events = 5,
        Clans = 6,
        Offers = 7,
        Pushes = 8,
        Mercs = 9,
        Other = 10,
        Server = 11,
    }
    #endregion
    private const string LogTag = "ServiceScene";
    private const string AllRegions = "all_regions";

    /// <summary>
    /// Dropdown containing cheat categories
    /// </summary>
    public Dropdown cheatCategories;

    /// <summary>
    /// Categories layouts
    /// </summary>
    public CheatCategoryLayout[] categoriesLayouts;

    /// <summary>
    /// What needs to be enabled, if running on platforms
    /// </summary>
    public GameObject[] neededForStandalone;

    #region ResourcesSection
    public InputField goldAmountInput;
    public InputField premAmountInput;
    public InputField battlePointsAmountInput;
    public InputField autoBattlePointsAmountInput;
    public InputField clanPointsAmountInput;
    public InputField stashAmountInput;
    public InputField ratingAmountInput;
    public InputField techAmountInput;
    #endregion
    #region HeroSection
    public InputField heroIdInput;
    public InputField heroLevelInput;
    public InputField heroExpInput;
    #endregion

    #region InventorySection
    public InputField inventoryIdInput;
    public InputField inventoryAmountInput;
    public InputField inventoryTierInput;
    #endregion

    #region QuestsAndRegionsSection
    public InputField questIdInput;
    public InputField nodeIdInput;

    public InputField phaseStateInput;

    public InputField serverQuestIdInput;
    public InputField expAmountInput;

    /// <summary>
    /// Scroll view, grid and button prefab for a selectable list in the quests and regions area.
    /// </summary>
    public ScrollRect selectionView;
    public GridLayoutGroup selectionPanel;
    public Button prefabButton;
    #endregion
    #region ClansSection
    public InputField chatUserId;
    public Text groupId;
    public Text actionId;

    public InputField eventScores;
    public InputField eventIdInput;
    public InputField heroTaskIdInput;
    #endregion

    public InputField offerIdInput;

    /// <summary>
    /// Dropdowns for choosing a region, a cooldown id and a server name.
    /// </summary>
    public Dropdown regions;
    public Dropdown cooldownIds;
    public Dropdown serverNames;
    public Toggle passMissionsToggle;

    public InputField mercLimit;
    public InputField pushTag;
}
