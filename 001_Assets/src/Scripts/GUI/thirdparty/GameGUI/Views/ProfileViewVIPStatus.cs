/*
 * Shows one numbered ribbon per configured item, each sized and colored by a VIP level. Awake
 * records each ribbon's original height and passes the ribbon to GUIUtils.materialSingleCopy
 * before its material is colored. Start applies the outline colors. OnDestroy destroys the ribbon
 * materials and, only if Start ran, the status fonts' shared materials. Both update and hide go
 * through updateVIPStatus, where a level of 0 or less hides the item.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class ProfileViewVIPStatus : MonoBehaviour
	{
		[Serializable]
		public class Item
		{
			public TextMeshProUGUI _status;

			public Image _ribbon;

			public Color _outlineColor;

			[HideInInspector]
			public float _ribbonOrgHeight;

			public GameObject root
			{
				get
				{
					return _status.transform.parent.gameObject;
				}
			}
		}

		[SerializeField]
		private List<Item> _items;

		private bool _started;

		public static ProfileViewVIPStatus load(Transform parent)
		{
			ProfileViewVIPStatus profileViewVIPStatus = TheGame.ioc.getClass<IGUILoader>().loadWidget<ProfileViewVIPStatus>(parent);
			// Position and scale are reset after loading so the widget sits at its parent's
			// origin.
			profileViewVIPStatus.RectTransform().anchoredPosition = Vector3.zero;
			profileViewVIPStatus.RectTransform().localScale = Vector3.one;
			return profileViewVIPStatus;
		}

		private void Awake()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				// Baseline height, so that ribbon growth is always computed from it and not from
				// an already grown size.
				_items[i]._ribbonOrgHeight = _items[i]._ribbon.rectTransform.rect.height;
				Material material = null;
				GUIUtils.materialSingleCopy(_items[i]._ribbon, ref material);
			}
		}

		private void Start()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				_items[i]._status.outlineColor = _items[i]._outlineColor;
			}
			_started = true;
		}

		private void OnDestroy()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				UnityEngine.Object.DestroyImmediate(_items[i]._ribbon.material, true);
				if (_started && _items[i]._status.fontSharedMaterial != null)
				{
					UnityEngine.Object.DestroyImmediate(_items[i]._status.fontSharedMaterial, true);
				}
			}
		}

		public void update(int[] vipStatusLevels)
		{
			for (int i = 0; i < _items.Count; i++)
			{
				// Levels map to items by index, and a null or short array gives 0 for the rest;
				// for example, {3} with two items shows the first as 3 and hides the second.
				int level = ((vipStatusLevels != null && vipStatusLevels.Length > i) ? vipStatusLevels[i] : 0);
				updateVIPStatus(_items[i], level);
			}
		}

		public void hide()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				updateVIPStatus(_items[i], 0);
			}
		}

		private void updateVIPStatus(Item item, int level)
		{
			if (level > 0)
			{
				item.root.SetActive(true);
				item._status.text = level.ToString();
				// The ribbon grows by the level itself; for example, an original height of 40 and
				// level 3 give 43.
				GUIUtils.setHeight(item._ribbon.rectTransform, item._ribbonOrgHeight + (float)level);
				// Level n uses vipRibbonColors[n-1]; levels beyond the list keep whatever colors
				// the material already has.
				if (GUIConstant.settings.vipRibbonColors.Count >= level)
				{
					LabelColorSet labelColorSet = GUIConstant.settings.vipRibbonColors[level - 1];
					item._ribbon.material.SetColor(ShaderCachedProperties._StrokeColor, labelColorSet.strokeColor);
					item._ribbon.material.SetColor(ShaderCachedProperties._ShieldColor, labelColorSet.shieldColor);
				}
			}
			else
			{
				item.root.SetActive(false);
			}
		}
	}
}
