/*
 * Splits item ids at the first colon into a general id and a tier: "gear:3" gives "gear" and "3",
 * while an id without a colon has no tier (null).
 */
using System;
using Data;
using UnityEngine;

namespace Game.Inventory
{
	public static class Inventory
	{
		public static string GeneralId(string itemId)
		{
			var pos = itemId.IndexOf(":");
			return pos == -1
				? itemId
				: itemId.Substring(0, pos);
		}

		public static string TierId(string itemId)
		{
			var pos = itemId.IndexOf(":");
			return pos == -1
				? null
				: itemId.Substring(pos+1);
		}

		public static string Booster = "booster";
		public static string Gear = "gear";
	}
	
	[Serializable()]
	public class InventoryItemWrapper
	{
		public string id;
		public int    count;
	}
}
