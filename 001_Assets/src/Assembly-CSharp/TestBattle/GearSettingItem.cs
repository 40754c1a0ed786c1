/*
 * Holds one editable gear row for the test-battle editor: an inventory type, an id text and a
 * count, with every edit reported through the callbacks passed to init. init must run before the
 * row is used. It clears each control's listeners before adding new ones, so calling init again
 * replaces the handlers instead of stacking them. The pick button lists template ids of the row's
 * type as sorted "key:tier" buttons in a popup. Clicking one writes it into the id field, calls
 * the update callback and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Common;
using Game;
using Game.Store;
using GameGUI;
using Game.Battle.Modification;
using Platform;

namespace Test
{
    public class GearSettingItem : MonoBehaviour
    {	
		[SerializeField]
		private Text typeText;
		[SerializeField]
		private InputField idInputField;
		[SerializeField]
		private InputField countInputField;
		[SerializeField]
		private Button removeButton;
		[SerializeField]
		private Button onIDSelect;

		[SerializeField]
		private ScrollRect selectionView;
		[SerializeField]
		private GridLayoutGroup selectionPanel;
		[SerializeField]
		private Button prefabButton;

		private Data.GameObjects.GOInventoryType _type;
		private int _count;


		public Data.GameObjects.GOInventoryType type
		{
			get
			{
				return this._type;
			}
		}

		public int count
		{
			get
			{
				return this._count;
			}
			// The setter also writes the field text so the display matches; typing in the field
			// updates only _count, through the onEndEdit handler.
			protected set
			{
				countInputField.text = value.ToString();
				this._count = value;
			}
		}

		public string id
		{
			get
			{
				return idInputField.text;
			}
		}

		public void init(string type, Action updateHeroGear, Action removeHeroGear, string id, int count)
		{
			Utils.tryParseEnum<Data.GameObjects.GOInventoryType>(type, out this._type);

			typeText.text = type;

			this.count = count;

			removeButton.onClick.RemoveAllListeners();
			// removeHeroGear runs first so that the rescan done by updateHeroGear no longer finds
			// this row.
			removeButton.onClick.AddListener(() =>
			{
				removeHeroGear();
				updateHeroGear();
			});

			countInputField.onEndEdit.RemoveAllListeners();
			countInputField.onEndEdit.AddListener(delegate(string value)
			{
				// int.Parse throws on empty or non-numeric text, and then updateHeroGear is not
				// called.
				this._count = int.Parse(value);
				updateHeroGear();
			});

			idInputField.text = id;
			idInputField.onEndEdit.RemoveAllListeners();
			idInputField.onEndEdit.AddListener(delegate(string value)
			{
				updateHeroGear();
			});

			onIDSelect.onClick.RemoveAllListeners();
			onIDSelect.onClick.AddListener(() =>
			{
				List<string> sortedNames = sortedIventoryItems(this._type);

				this.showSelectionRoutine(sortedNames, idInputField, updateHeroGear);
			});
		}

		/// <summary>
		/// Each matching template adds one entry per tier key; a template "sword" with tiers 1 and
		/// 2 yields "sword:1" and "sword:2".
		/// </summary>
		List<string> sortedIventoryItems(Data.GameObjects.GOInventoryType type)
		{
			ISimpleLibrary<Booster> boosters = TheGame.ioc.getClass<ISimpleLibrary<Booster>>();
			ISimpleLibrary<Game.Gear.GearTemplate> templates = TheGame.ioc.getClass<ISimpleLibrary<Game.Gear.GearTemplate>>();

			var names = new List<string>();
			foreach (var key in templates.keys)
			{
				var item = templates.itemById(key);
				if (item.type == type)
				{
					foreach (var tier in item.tier)
					{
						names.Add(string.Format("{0}:{1}", key, tier.Key));
					}
				}
			}
			return getSortedNames(names, key => key);
		}

		List<string> getSortedNames<T>(IEnumerable<T> collection, Func<T, string> selectName)
		{
			var names = new List<string>();
			foreach (var item in collection)
			{
				names.Add(selectName(item));
			}
			// The comparison is textual, so "sword:10" sorts before "sword:2".
			names.Sort((x, y) => x.CompareTo(y));
			return names;
		}

		

		void showSelectionRoutine(List<string> names, InputField target, Action updateHeroGear)
		{
			// Old buttons are cleared first so that repeated clicks do not pile up duplicates.
			selectionPanel.transform.destroyChildren(true);

			this.selectionView.gameObject.SetActive(true);

			for (var i = 0; i < names.Count; i += 1)
			{
				createSelectionItem(names[i], target, updateHeroGear);
			}
		}

		void createSelectionItem(string itemName, InputField targetInput, Action updateHeroGear)
		{
			Button btn = Instantiate(prefabButton);

			btn.defaults(selectionPanel.transform);
			var btnText = btn.GetComponentInChildren<Text>();
			btnText.text = itemName;

			// Each button captures its own itemName, so a click writes that exact "key:tier" text.
			btn.onClick.AddListener(() =>
			{
				targetInput.text = itemName;
				updateHeroGear();
				this.selectionView.gameObject.SetActive(false);
			});
		}
	}
}
