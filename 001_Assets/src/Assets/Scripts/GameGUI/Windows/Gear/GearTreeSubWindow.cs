/*
 * Shows a gear crafting tree: a selected target item, up to three ingredient items and a row of
 * earlier targets. show moves the previous target onto the _history stack and adds a matching item
 * under _itemHistoryParent, so stack entries and history children stay in the same order;
 * popHistory removes both together. Clicking an ingredient or a history entry raises onClicked,
 * and GearWindow answers by showing itself again, which can call show here. showGemsCraft instead
 * shows the next tier of an item, priced in premium currency, and its items open tooltips rather
 * than navigating.
 */
using System.Collections.Generic;
using Game.Gear;
using Common;
using Data.GameObjects;
using Game.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Interfaces.GameGUI;

namespace GameGUI.Windows.Gear {
	public class GearTreeSubWindow : MonoBehaviour, IGUISpecialized {
		/// <summary>
		/// Only the newest this many history entries stay visible; toggleHistory hides older ones.
		/// </summary>
		private const int ViewableHistoryCount = 2;

		private readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();
		private readonly Stack<GearWrapper>        _history   = new Stack<GearWrapper>();

		/// <summary>
		/// Exactly three ingredient items are created in Awake, so a recipe passed to updateRecipe
		/// must have at most three entries.
		/// </summary>
		private readonly List<GearItem> _recipeItems = new List<GearItem>();

		[SerializeField] private Image       _background;
		[SerializeField] private Transform   _itemHistoryParent;
		[SerializeField] private Transform   _itemTargetParent;
		[SerializeField] private Transform   _recipeLayout;
		[SerializeField] private Transform   _itemOneParent;
		[SerializeField] private Transform   _itemTwoParent;
		[SerializeField] private Transform   _itemThreeParent;
		[SerializeField] private Image       _recipePartsLink;
		[SerializeField] private RectTransform _craftArrow;
		[SerializeField] private Button      _backHistoryButton;
		[SerializeField] private Button      _backButton;
		[SerializeField] private Currency    _currency;
		
		private GearItem _itemTarget;
		private GearItem _gearItemPrefab;

		private GearWrapper  wrapper { get; set; }
		public event System.Action<GearWrapper> onClicked;
		public event System.Action onBackClick;

		public WindowSpecialized windowSpecialized { set { GUIUtils.setBackWindowSpec(_background, null, value); } }

		private void Awake() {
			_gearItemPrefab = GearItem.prefab();
			_itemTarget = GUIUtils.defaults(GUIUtils.dupe(_gearItemPrefab), _itemTargetParent) as GearItem;

			_recipeItems.Add(GUIUtils.defaults(GUIUtils.dupe(_gearItemPrefab), _itemOneParent) as GearItem);
			_recipeItems.Add(GUIUtils.defaults(GUIUtils.dupe(_gearItemPrefab), _itemTwoParent) as GearItem);
			_recipeItems.Add(GUIUtils.defaults(GUIUtils.dupe(_gearItemPrefab), _itemThreeParent) as GearItem);

			_itemTarget.showSelected();

			// onClicked runs before popHistory, so the peeked entry is still in the stack and
			// show's history check stops the current target from being pushed again.
			_backHistoryButton.onClick.AddListener(() => {
				GearWrapper targetWrapper = _history.Peek();
				onClicked(targetWrapper);
				popHistory(targetWrapper);
			});

			_backButton.onClick.AddListener(() => { onBackClick(); });

			toggleHistory();
		}

		private void OnEnable() { windowSpecialized = WindowSpecialized.Collection; }

		public void show(GearWrapper wrapper) {
			_currency.type = Currency.Type.gold;
			List<GearDataWithCount> recipe = wrapper.templateTier.craft.reciped();

			// The old target is pushed only when it is a different item and the new one is not
			// already in history, which prevents duplicates when stepping back.
			if(this.wrapper != null && this.wrapper.inventoryId != wrapper.inventoryId && !_history.has(item => item.inventoryId == wrapper.inventoryId)) {
				pushToHistory(this.wrapper);
			}

			this.wrapper = wrapper;
			_itemTarget.update(wrapper);
			updateRecipe(recipe);

			gameObject.SetActive(true);
			_backButton.gameObject.SetActive(false);
		}

		public void showGemsCraft(GearWrapper gearWrapper) {
			_currency.type = Currency.Type.premium;

			// The model builds a wrapper for tier+1 of the same item, and that wrapper becomes the
			// displayed target.
			GearWrapper nextGearWrapper = _gearModel.instance.wrapGear(new GearData { item_id = gearWrapper.id, tier = gearWrapper.tier + 1 });
			wrapper = nextGearWrapper;

			_itemTarget.update(nextGearWrapper, true, true);
			_itemTarget.onClick += () => {
				_itemTarget.showTooltip();
			};

			List<GearDataWithCount> recipe = gearWrapper.templateNextTier.craft.reciped();
			updateRecipe(recipe, true);

			_itemTarget.button.enabled = true;
			gameObject.SetActive(true);
			_backButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// Only the target and the history children are searched; if no item matches, nothing
		/// plays.
		/// </summary>
		public void showCrafted(string inventoryId) {
			GearItem targetGearItem;

			if(_itemTarget.inventoryId == inventoryId) {
				targetGearItem = _itemTarget;
			} else {
				GearItem[] recipeGears = _itemHistoryParent.GetComponentsInChildren<GearItem>();
				targetGearItem = recipeGears.find(item => item.inventoryId == inventoryId);
			}

			if(targetGearItem == null) {
				return;
			}

			targetGearItem.initAnimation();
			targetGearItem.play(GearItem.Animation.Crafted);
		}

		/// <summary>
		/// Each pushed wrapper gets its own history item with an arrow, and clicking it steps back
		/// to that wrapper.
		/// </summary>
		private void pushToHistory(GearWrapper wrapper) {
			if(wrapper == null) {
				return;
			}

			_history.Push(wrapper);

			GearItem gearItemHistory = GUIUtils.defaults(GUIUtils.dupe(_gearItemPrefab), _itemHistoryParent) as GearItem;
			appendArrow(gearItemHistory);
			gearItemHistory.update(wrapper);
			gearItemHistory.onClick += () => {
				onClicked(wrapper);
				popHistory(wrapper);
			};

			toggleHistory();
		}

		private void appendArrow(GearItem target) {
			RectTransform arrowDup = GUIUtils.dupe(_craftArrow);
			arrowDup.SetParent(target.transform, false);
		}

		/// <summary>
		/// GearWrapper does not override Equals, so entries match by reference; everything newer
		/// than the clicked wrapper is popped along with it. DestroyImmediate updates childCount at
		/// once, which the next loop pass and toggleHistory's GetChild calls depend on.
		/// </summary>
		private void popHistory(GearWrapper wrapper) {
			while(_history.Count > 0) {
				bool popedWrapper = _history.Pop().Equals(wrapper);

				int lastIndex = _itemHistoryParent.childCount - 1;
				Transform lastItem = _itemHistoryParent.GetChild(lastIndex);
				DestroyImmediate(lastItem.gameObject);

				if(popedWrapper) {
					break;
				}
			}

			toggleHistory();
		}

		/// <summary>
		/// With five entries, from is 3, so children 3 and 4 show and 0 to 2 are hidden; with two
		/// or fewer entries, from is at most 0 and all of them show.
		/// </summary>
		private void toggleHistory() {
			bool isHistoryActive = _history.Count > 0;
			_itemHistoryParent.gameObject.SetActive(isHistoryActive);
			_backHistoryButton.gameObject.SetActive(isHistoryActive);

			int count = _history.Count;
			int from = count - ViewableHistoryCount;

			for(int i = 0; i < count; i++) {
				Transform item = _itemHistoryParent.GetChild(i);
				item.gameObject.SetActive(i >= from);
			}
		}

		/// <summary>
		/// Normal mode lets craftable ingredients navigate through onClicked and disables the rest;
		/// specialCraft makes every ingredient open its tooltip.
		/// </summary>
		private void updateRecipe(List<GearDataWithCount> recipe, bool specialCraft = false) {
			for(int i = 0; i < recipe.Count; i++) {
				GearItem item = _recipeItems[i];
				GearWrapper data = _gearModel.instance.wrapGear(recipe[i]);
				item.update(data, true, true);
				item.showCount(data.count, data.required);

				if(data.craftable && !specialCraft) {
					item.onClick = () => {
						onClicked(data);
					};

					item.button.interactable = true;
				} else if(specialCraft) {
					item.onClick = () => {
						item.showTooltip();
					};
					
					item.button.interactable = true;
					item.button.enabled = true;
				} else {
					item.button.interactable = false;
				}		
			}

			foreach(Transform child in _recipeLayout) {
				// Children of the layout before index 2n-1 stay active, so two ingredients keep
				// indices 0 to 2 and one ingredient keeps only index 0.
				bool isActive = child.transform.GetSiblingIndex() < recipe.Count * 2 - 1;
				child.gameObject.SetActive(isActive);
			}

			_recipePartsLink.gameObject.SetActive(recipe.Count > 1);
		}
	}
}
