/*
 * Builds localization key strings for heroes, items and region objects from ids, and precomputes
 * invariant-culture weekday names ordered from Monday. Keys are only formatted here. Nothing is
 * looked up.
 */
using System.Globalization;

namespace Data
{
	// Пути ключей локализации игровых сущностей (героев, предметов, объектов карты) и названия дней недели
	public static class LocPath
	{
		// дни недели с понедельника: сокращённые (заглавными) и полные
		public static readonly string[] DaysShort = days(true);
		public static readonly string[] DaysLong = days(false);

		/// <summary>
		/// Invariant names start on Sunday, so index (i + 1) % 7 shifts them: result[0] is Monday
		/// and result[6] is Sunday. Short names are upper-cased, for example "Mon" becomes "MON".
		/// </summary>
		private static string[] days(bool abbreviated)
		{
			var format = CultureInfo.InvariantCulture.DateTimeFormat;
			var names = abbreviated ? format.AbbreviatedDayNames : format.DayNames;
			var result = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				var name = names[(i + 1) % names.Length];
				result[i] = abbreviated ? name.ToUpperInvariant() : name;
			}
			return result;
		}

		public static class Hero
		{
			public static string Name(string heroId) { return string.Format("hero/{0}/name", heroId); }
			public static string Description(string heroId) { return string.Format("hero/{0}/description", heroId); }
			/// <summary>
			/// The faction is formatted with its ToString, so an enum gives its member name.
			/// </summary>
			public static string Faction(object faction) { return string.Format("hero/faction/{0}", faction); }
			public static string Rarity(string rarity) { return string.Format("hero/rarity/{0}", rarity); }
		}

		public static class Item
		{
			public static string Name(string itemId) { return string.Format("item/{0}/name", itemId); }
			public static string NameUncolored(string itemId) { return string.Format("item/{0}/name_uncolored", itemId); }
			/// <summary>
			/// The type goes between "item" and the id, which makes a different key from the
			/// single-argument Name.
			/// </summary>
			public static string Name(Game.Inventory.ItemType type, string itemId) { return string.Format("item/{0}/{1}/name", type, itemId); }
			public static string Description(Game.Inventory.ItemType type, string itemId) { return string.Format("item/{0}/{1}/description", type, itemId); }
		}

		public static class RegionObjects
		{
			/// <summary>
			/// A fixed key that takes no id.
			/// </summary>
			public const string WeeklyName = "dialog/weekly/name";

			public static string RegionName(string regionId) { return string.Format("dialog/region_info/{0}/name", regionId); }
			public static string EncounterName(string encounterId) { return string.Format("dialog/encounter/{0}/name", encounterId); }
			public static string EncounterDescription(string encounterId) { return string.Format("dialog/encounter/{0}/description", encounterId); }
			public static string PvpBuildingName(string buildingId) { return string.Format("dialog/pvp_building/{0}/name", buildingId); }
		}
	}
}
