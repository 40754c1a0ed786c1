/*
 * Maps string keys to sprites set in the inspector. The first item with the key wins, and an
 * unknown key returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI
{
	/// <summary>
	/// Картинки виджета по ключам, заданные в префабе
	/// </summary>
	public class SpritesMap : MonoBehaviour
	{
		[Serializable]
		public class Item
		{
			public string key;
			public Sprite sprite;
		}

		[SerializeField] private List<Item> _items = new List<Item>();

		public Sprite GetSprite(string key)
		{
			var item = _items.Find(x => x.key == key);
			return item != null ? item.sprite : null;
		}
	}
}
