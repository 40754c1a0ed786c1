/*
 * Shows a paged grid of gear, 24 cells per page, and raises onClicked when a cell is picked. show
 * stores the list, optionally sorts it, works out the page count and which page holds the
 * preselected entry, and refreshes the pagination. Page changes are handled by onPageChanged,
 * which cuts out the page's slice, destroys the previous cells and builds new ones from the
 * prefab. The highlighted cell is remembered by inventory id, so it is highlighted again whenever
 * its page is rebuilt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Game.Auxiliary;
using GameGUI.Other;
using Data.GameObjects;
using Interfaces.GameGUI;

namespace GameGUI.Windows.Gear
{
    public class GearInventorySubWindow : MonoBehaviour, IGUISpecialized
    {
        [SerializeField] Image _background;
        [SerializeField] Transform _inventory;
        [SerializeField] PaginationPanel _pagination;
        [SerializeField] Currency _currency;

        /// <summary>
        /// Prefab cloned for each cell on the current page.
        /// </summary>
        [SerializeField] GearItem _gearItem;

        readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();
        List<GearItem> _items = new List<GearItem>();

        List<GearWrapper> _inventoryList;
        GearItem _viewing;
        /// <summary>
        /// Inventory id of the last highlighted cell, kept across page rebuilds.
        /// </summary>
        string _viewingId;

        int _gridPageCount = 24;

        public event Action<GearWrapper> onClicked;

        public WindowSpecialized windowSpecialized { set { GUIUtils.setBackWindowSpec(_background, null, value); } }

        void Awake()
        {
            _items = new List<GearItem>();
            // Subscribed once in Awake. onPageChanged is the only place that rebuilds the grid.
            _pagination.onPageChange += onPageChanged;
        }

        void OnEnable()
        {
            windowSpecialized = WindowSpecialized.Collection;
        }

        /// <summary>
        /// The list is kept by reference, so sorting reorders the caller's own list.
        /// </summary>
        public void show(List<GearWrapper> inventoryList, bool isSortable = true, GearWrapper selected = null)
        {
            _inventoryList = inventoryList;

            if (isSortable)
            {
                _inventoryList.Sort(compareTierFactionIdent);
            }

            // For example, 50 entries / 24 = 2.08, which rounds up to 3 pages.
            float pages = ((float)inventoryList.Count / _gridPageCount);
            int selectedIndex = 0;

            if (selected != null)
            {
                // The preselected entry is matched by id and tier, not by reference. If it is not
                // in the list, the selection is dropped.
                GearWrapper resultSelected = inventoryList.FirstOrDefault(x => x.id == selected.id && x.tier == selected.tier);

                if (resultSelected != null)
                {
                    // The index is turned into a page number. For example, index 30 / 24 = 1.25,
                    // which floors to page 1.
                    selectedIndex = Mathf.FloorToInt((float)inventoryList.IndexOf(resultSelected) / _gridPageCount);
                }
                else
                {
                    selected = null;
                }
            }


            _pagination.refresh(Mathf.CeilToInt(pages), selectedIndex);

            // _items holds the cells that setDataOnGrid built most recently. Clicking the first
            // cell, or the one matching the selection, raises onClicked and moves the highlight.
            var firstItem = _items.FirstOrDefault();
            if (firstItem != null && selected == null)
            {
                firstItem.onClick();
            }
            else
            {               
                var selectedItem = _items.FirstOrDefault(x => x.wrapper.id == selected.id && x.wrapper.tier == selected.tier);
                if(selectedItem != null)
                {
                    selectedItem.onClick();
                }
            
            }

            if (_currency != null)
            {
                var _firstElement = _inventoryList.FirstOrDefault();
                if (_firstElement != null)
                {
                    // The currency panel shows unless the first entry is a plain gear item.
                    _currency.gameObject.SetActive(_firstElement.template.type != GOInventoryType.gear_item);
                }
            }
        }

        void setDataOnGrid(List<GearWrapper> inventoryPart)
        {
            clearData();

            foreach (var invData in inventoryPart)
            {
                var itemGO = Instantiate(_gearItem, _inventory);
                var item = itemGO.GetComponent<GearItem>();
                item.update(invData);
                _items.Add(item);

                
                // Only non-plain gear gets a craftability flag, checked through the gear model
                // with a requirement holder passed by ref.
                if (invData.template.type != GOInventoryType.gear_item)
                {
                        var required = new RecompenseHelper();
                        item.canCraftNow = invData.template.type != GOInventoryType.gear_item && _gearModel.instance.canCraftGems(invData, ref required);
                }
                // Each cell's handler captures its own data, raises onClicked, then moves the
                // highlight to that cell.
                item.onClick += delegate
                {
                    onClicked(invData);
                    toggleCurrent(item);
                };
                
                // Highlights the remembered cell again if it lands on this page.
                if (_viewingId == invData.inventoryId)
                {
                    toggleCurrent(item);
                }
            }
        }

        /// <summary>
        /// Destroys the cell GameObjects and empties the list, so no cells from the previous page
        /// are left behind.
        /// </summary>
        void clearData()
        {
            if (_items.Count > 0)
            {
                foreach (var i in _items)
                {
                    Destroy(i.gameObject);
                }

                _items.Clear();
            }
        }

        private void onPageChanged(int index)
        {
            // With no data, the grid is just cleared.
            if (_inventoryList == null || _inventoryList.Count == 0)
            {
                clearData();
                return;
            }

            // For example, page 2 of 50 entries gives 48..71, which is clamped to 48..49, so two
            // cells are shown. Clamping also keeps an out-of-range page inside the list.
            int firstToShow = index * _gridPageCount;
            int lastToShow = firstToShow + _gridPageCount - 1;
            int listMaxId = _inventoryList.Count - 1;

            firstToShow = Mathf.Clamp(firstToShow, 0, listMaxId);
            lastToShow = Mathf.Clamp(lastToShow, firstToShow, listMaxId);

            List<GearWrapper> resultData = new List<GearWrapper>();

            for (int i = firstToShow; i <= lastToShow; i++)
            {
                resultData.Add(_inventoryList[i]);
            }

            setDataOnGrid(resultData);
        }

        /// <summary>
        /// Resets the previous cell to normal and records the new one, including its inventory id,
        /// for later rebuilds.
        /// </summary>
        void toggleCurrent(GearItem item)
        {
            if (_viewing != null)
            {
                _viewing.showNormal();
            }

            item.showSelected();

            _viewing = item;
            _viewingId = item.inventoryId;
        }

        /// <summary>
        /// Higher tiers come first, then faction in ascending order, then id in ascending order.
        /// </summary>
        static int compareTierFactionIdent(GearWrapper first, GearWrapper second)
        {
            int tierComparison = first.tier.CompareTo(second.tier);

            if (tierComparison != 0)
            {
                return -tierComparison;
            }

            int factionComparison = first.template.faction.CompareTo(second.template.faction);

            if (factionComparison != 0)
            {
                return factionComparison;
            }
            return first.id.CompareTo(second.id);
        }
    }
}
