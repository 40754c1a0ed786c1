/*
 * Builds a row of tab buttons by copying a hidden prefab and keeps track of which tab is selected.
 * The current index starts at a sentinel that means "none selected". refresh re-evaluates which
 * tabs are enabled, moves the selection to the first enabled tab when needed, and hides the row
 * when fewer than two tabs are enabled. TabPanel<T> wraps a panel built from an enum so callers
 * can work with enum values instead of indices.
 */
using Common;
using Platform;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class TabPanel : GUIView
	{
		/// <summary>
		/// Sentinel for "no tab selected yet". changeCurrentTab skips deselecting the old tab while
		/// this is the current value.
		/// </summary>
		const int FakeStartTab = 999;
		[SerializeField] TabButton _prefab;

		List<TabButton> _tabs;
		int _current = FakeStartTab;
		Func<int, bool> _isActiveCheck;

		public event Action<int> onSelected;

		public int count { get { return _tabs.Count; } }

		public int current
		{
			get
			{
				return _current;
			}
			set
			{
				changeCurrentTab(value);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// The prefab stays inactive as a template; init activates each copy.
			_prefab.gameObject.SetActive(false);
		}

		public static TabPanel createAfterDivider(GameObject parent)
		{
			var divider = parent.findChildRecursive<Transform>("Divider");
			var tabs = TheGame.ioc.getClass<IGUILoader>().loadWidget<TabPanel>(divider.parent, false);

			tabs.transform.SetSiblingIndex(divider.GetSiblingIndex() + 1);
			tabs.name = "Tabs";

			return tabs;
		}

		public static TabPanel createInViewContaner(GameObject parent)
		{
			var container = parent.findChildRecursive<Transform>("ViewAndTabContainer");
			var tabs = TheGame.ioc.getClass<IGUILoader>().loadWidget<TabPanel>(container, false);
			tabs.transform.SetAsFirstSibling();
			tabs.name = "Tabs";

			return tabs;
		}

		public TabButton[] init(string[] tabNames, Func<int, bool> isActiveCheck = null)
		{
			_tabs = new List<TabButton>();
			_isActiveCheck = isActiveCheck;

			for (int i = 0; i < tabNames.Length; i++)
			{
				string tabName = tabNames[i];
				TabButton button = _prefab.dupe();
				button.text.text = tabName;
				button.name = tabName;
				button.setSelected(false);
				// A per-iteration copy, so each listener selects its own tab and not the loop's
				// final index.
				int tabNumberSave = i;
				button.button.onClick.AddListener(() =>
				{
					changeCurrentTab(tabNumberSave);
				});
				button.gameObject.SetActive(true);
				_tabs.Add(button);
			}

			return _tabs.ToArray();
		}

		/// <summary>
		/// Tab names come from the enum's names, and each name is passed to the parent's
		/// GUILocalized for translation. The optional check receives the enum value at the tab's
		/// position.
		/// </summary>
		public TabPanel<T> init<T>(Func<T, bool> isActiveCheck = null) where T : struct, IConvertible
		{
			string[] names = Enum.GetNames(typeof(T));
			T[] values = Enum.GetValues(typeof(T)) as T[];
			if (isActiveCheck == null)
				init(names);
			else
				init(names, index => isActiveCheck(values[index]));

			var localize = GetComponentInParent<GUILocalized>();
			for (int i = 0; i < names.Length; i++)
			{
				localize.translate(_tabs[i]);
			}

			return new TabPanel<T>(this);
		}

		public TabButton tabButton(int index)
		{
			return _tabs[index];
		}

		/// <summary>
		/// Selecting the already current tab does nothing and raises no event.
		/// </summary>
		void changeCurrentTab(int current)
		{
			if (_current == current)
				return;

			if (_current != FakeStartTab)
				_tabs[_current].isSelected = false;
			_tabs[current].isSelected = true;
			_current = current;

			onSelected?.Invoke(current);
		}

		public void refresh()
		{
			refreshActiveTab();
			refreshEnabled();
		}

		void refreshActiveTab()
		{
			if (_isActiveCheck != null)
			{
				for (int i = 0; i < _tabs.Count; i++)
				{
					_tabs[i].isEnabled = _isActiveCheck(i);
				}
			}

			// The short-circuit keeps the sentinel from being used as an index. If no tab is
			// enabled, the current selection is left unchanged.
			if (current == FakeStartTab || !_tabs[current].isEnabled)
			{
				var next = firstActiveTab();
				if (next.HasValue)
					current = next.Value;
			}
		}

		void refreshEnabled()
		{
			// The row shows only when at least two tabs are enabled; for example, 3 tabs with 1
			// enabled hides it.
			bool enabled = _tabs.FindAll(item => item.isEnabled).Count > 1;
			gameObject.SetActive(enabled);
		}

		int? firstActiveTab()
		{
			for (int i = 0; i < _tabs.Count; i++)
			{
				if (_tabs[i].isEnabled)
					return i;
			}
			return null;
		}
	}

	/// <summary>
	/// tabButton and the currentTab setter convert the enum value to a number and use it as the tab
	/// index. The getter and onSelected map an index back by its position in the enum's value list,
	/// so the two directions agree when the values run 0, 1, 2 in order.
	/// </summary>
	public class TabPanel<T> where T : struct, IConvertible
	{
		readonly TabPanel _donor;
		readonly T[] _tabsEnum;

		public TabPanel(TabPanel donor)
		{
			_donor = donor;
			_tabsEnum = Utils.getEnumValues<T>();
			_donor.onSelected += (index) =>
			{
				onSelected?.Invoke(_tabsEnum[index]);
			};
		}

		public event Action<T> onSelected;

		public TabButton tabButton(T value)
		{
			return _donor.tabButton(Convert.ToInt16(value));
		}

		public T currentTab
		{
			get
			{
				return _tabsEnum[_donor.current];
			}
			set
			{
				_donor.current = Convert.ToInt16(value);
			}
		}

		public GameObject gameObject
		{
			get
			{
				return _donor.gameObject;
			}
		}

		public void refresh()
		{
			_donor.refresh();
		}
	}
}
