/*
 * Dialog that lists sites in a grid, split into Active and Unavailable tabs. Awake wires the list
 * so that the prefab is chosen from the wrapper's data type and each item receives its wrapper
 * through ISiteView.setData. It creates a hidden tab panel whose tabs are available based on
 * wrapper.isActive; selecting a tab filters the view model. replace copies the incoming list into
 * the model and refreshes it, and each refresh updates the tabs, adjusts the top paddings and
 * calls TryReady.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
using GameGUI.ListView;
using Game.Mission;
using Platform;
using GameGUI.Widgets;
using Data;
using System.Linq;
using Data.GameObjects;

namespace GameGUI.Windows.Sites
{
	public class SitesWindow : GUIDialog, ISitesView
	{
		public Action<string> onTransportToBuilding { get; set; }
		public Action<string> onAttackPvPBuilding { get; set; }
		public Action<string, Action<Game.Auxiliary.RecompenseHelper>> onClaimReward { get; set; }

		[SerializeField]
		private ItemsListView _sitesList;

		private TabPanel<Tabs> _tabPabel;

		private ItemsListViewModel<SiteWrapper> _sitesViewModel;

		private GridLayoutGroup _sitesGrid;
		/// <summary>
		/// The grid's top padding from the prefab, restored whenever the tab panel is visible.
		/// </summary>
		private int _orgSitesGridTopPadding;

		protected override void Awake()
		{
			base.Awake();

			_sitesGrid = _sitesList.GetComponent<GridLayoutGroup>();
			_orgSitesGridTopPadding = _sitesGrid.padding.top;

			_sitesList.prefabSelection = providePrefab;
			_sitesList.onSetData += (object data, GameObject siteGO) =>
			{
				siteGO.GetComponent<ISiteView>().setData(data);
				siteGO.SetActive(true);
			};

			_sitesViewModel = new ItemsListViewModel<SiteWrapper>();
			_tabPabel = TabPanel.createInViewContaner(gameObject)
				.init<Tabs>((Tabs tab) =>
				{
					if (tab == Tabs.Active) return _sitesViewModel.has(wrapper => wrapper.isActive);
					else return _sitesViewModel.has(wrapper => !wrapper.isActive);
				});
			_tabPabel.gameObject.SetActive(false);
			_tabPabel.onSelected += (Tabs tab) =>
			{
				if (tab == Tabs.Active) _sitesViewModel.filter(wrapper => wrapper.isActive);
				else _sitesViewModel.filter(wrapper => !wrapper.isActive);
				_sitesViewModel.refresh();
			};
			_tabPabel.currentTab = Tabs.Active;

			_sitesList.viewModel = _sitesViewModel;
			_sitesViewModel.onRefresh += onModelRefresh;

			// The loading indicator stays on until replace receives a non-empty list.
			loadingActive = true;
		}

		protected override void OnDestroy()
		{
			_sitesViewModel.onRefresh -= onModelRefresh;
			base.OnDestroy();
		}

		public void replace(IList<SiteWrapper> data)
		{
			// A null or empty list keeps the loading indicator on; a non-null list is copied
			// before it is handed to the model.
			loadingActive = data == null || data.Count <= 0;
			_sitesViewModel.replace(data == null ? null : new List<SiteWrapper>(data));
			_sitesViewModel.refresh();
		}

		/// <summary>
		/// Index 0 serves PvPBuildingWrapper data and index 1 PvPBuildingTemplate data; any other
		/// type logs an error and returns null. The data must be a SiteWrapper, or reading .data
		/// throws.
		/// </summary>
		private GameObject providePrefab(GameObject[] prefabs, object data)
		{
			object wrapper = (data as SiteWrapper).data;
			if (wrapper is Game.PvP.Building.PvPBuildingWrapper)
			{
				return prefabs[0];
			}
			if (wrapper is Game.PvP.Building.PvPBuildingTemplate)
			{
				return prefabs[1];
			}

			TheGame.ioc.getClass<ILog>().LogError(GetType().ToString(), "Unknown data type!");
			return null;
		}

		private void onModelRefresh()
		{
			_tabPabel.refresh();
			// With the tab panel hidden, the grid gets TopTitlePadding and the parent layout gets
			// the same amount negated, e.g. 40 and -40, so the two offsets cancel out.
			_sitesGrid.padding.top = _tabPabel.gameObject.activeSelf ? _orgSitesGridTopPadding : GUIConstant.TopTitlePadding;
			_tabPabel.gameObject.transform.parent.GetComponent<VerticalLayoutGroup>().padding.top = _tabPabel.gameObject.activeSelf ? 0 : -GUIConstant.TopTitlePadding;

			TryReady();
		}

		public enum Tabs
		{
			Active,
			Unavailable
		}
	}
}
