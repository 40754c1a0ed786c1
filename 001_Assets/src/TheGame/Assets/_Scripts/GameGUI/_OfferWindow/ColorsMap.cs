/*
 * Maps string keys to colors set in the inspector. Lookup is a linear scan where the first match
 * wins, and an unknown key yields white.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI
{
	/// <summary>
	/// Цвета виджета по ключам, заданные в префабе
	/// </summary>
	public class ColorsMap : MonoBehaviour
	{
		[Serializable]
		public class Item
		{
			public string key;
			public Color color = Color.white;
		}

		[SerializeField] private List<Item> _items = new List<Item>();

		public Color GetColor(string key)
		{
			var item = _items.Find(x => x.key == key);
			return item != null ? item.color : Color.white;
		}
	}
}
