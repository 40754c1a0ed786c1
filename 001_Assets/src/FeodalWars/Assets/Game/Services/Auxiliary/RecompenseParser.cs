/*
 * Turns server data into a RecompenseHelper from one of the three shapes listed in the class
 * summary. parse dispatches on the runtime type: lists go through parseEntry for each [type,
 * value] or [type, id, value] entry, dictionaries go through parseDictionary, and any other input
 * returns null. For dictionaries, isUserChange decides whether only explicit add and remove keys
 * count. changeSign turns each key's merge command into +1, -1 or 0, and toInt converts the value.
 * Dictionary types accumulate in the helper's live dictionaries, integer types through add.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Game.Store;
using InventoryTypes = Game.Inventory.Inventory;

namespace Game.Auxiliary
{
	/// <summary>
	/// Разбирает награду/цену из данных сервера:
	///  - список записей [тип, значение] или [тип, id, значение], например [["gold", 100], ["inventory", "booster_1", 2]];
	///  - словарь { тип: значение, тип: { id: значение } };
	///  - изменение пользователя { "wealth": { "+gold": 100 }, "+exp": 10, "inventory": { "by_type": { "booster": { "+booster_1": 1 } } } }
	/// </summary>
	public class RecompenseParser : ICustomParser
	{
		private const string WealthKey = "wealth";
		private const string InventoryKey = "inventory";
		private const string ByTypeKey = "by_type";

		public RecompenseHelper parse(object data)
		{
			var result = new RecompenseHelper();

			if (data is List<object>)
			{
				var list = data as List<object>;
				// A list that starts with a string is a single entry such as ["gold", 100].
				// Otherwise each element that is itself a list is an entry, and other elements are
				// skipped.
				if (list.Count > 0 && list[0] is string)
				{
					parseEntry(result, list);
				}
				else
				{
					foreach (var entry in list)
					{
						if (entry is List<object>)
						{
							parseEntry(result, entry as List<object>);
						}
					}
				}
				return result;
			}

			if (data is Dictionary<string, object>)
			{
				var dict = data as Dictionary<string, object>;
				parseDictionary(result, dict, isUserChange(dict));
				return result;
			}

			// An empty list or dictionary gives an empty helper, but unsupported input returns
			// null.
			return null;
		}

		object ICustomParser.parse(object data)
		{
			return parse(data);
		}

		/// <summary>
		/// Раскладывает предметы награды по типам: Inventory.Booster / Inventory.Gear : { id : количество }
		/// </summary>
		public static Dictionary<string, Dictionary<string, int>> inventoryByType(Dictionary<string, int> inventory)
		{
			if (inventory == null)
			{
				return null;
			}

			// Without a registered booster library, every item is classed as Gear.
			var boosters = TheGame.ioc.getClass<ISimpleLibrary<Booster>>();
			var result = new Dictionary<string, Dictionary<string, int>>();
			foreach (var pair in inventory)
			{
				// The item id is mapped through GeneralId only for the booster lookup; the
				// original key is kept in the result, and duplicate keys add up.
				string type = boosters != null && boosters.itemById(InventoryTypes.GeneralId(pair.Key)) != null
					? InventoryTypes.Booster
					: InventoryTypes.Gear;

				Dictionary<string, int> items;
				if (!result.TryGetValue(type, out items))
				{
					items = new Dictionary<string, int>();
					result.Add(type, items);
				}
				int count;
				items.TryGetValue(pair.Key, out count);
				items[pair.Key] = count + pair.Value;
			}
			return result;
		}

		private static void parseEntry(RecompenseHelper result, List<object> entry)
		{
			Recompense type;
			// Entries shorter than two elements, or whose type name does not parse as a Recompense
			// value, add nothing.
			if (entry.Count < 2 || !(entry[0] is string) || !Enum.TryParse((string)entry[0], out type))
			{
				return;
			}

			Dictionary<string, int> items = result.itemsByType(type);
			if (items != null)
			{
				// Three elements give one item: ["inventory", "booster_1", 2] adds 2 to booster_1.
				// Two elements with a dictionary add each entry in template mode, where unmarked
				// keys also add.
				if (entry.Count > 2)
				{
					addItem(items, entry[1].ToString(), toInt(entry[2]));
				}
				else if (entry[1] is Dictionary<string, object>)
				{
					addItems(items, entry[1] as Dictionary<string, object>, false);
				}
			}
			else
			{
				// Integer types take the second element and ignore any extra ones; none parses but
				// is then dropped by add.
				result.add(type, toInt(entry[1]));
			}
		}

		/// <param name="changesOnly">словарь - изменение состояния пользователя: учитываются только +/-</param>
		private static void parseDictionary(RecompenseHelper result, Dictionary<string, object> dict, bool changesOnly)
		{
			foreach (var pair in dict)
			{
				// Names are matched after MergeObject.getFieldName, while the raw key is kept for
				// changeSign, which reads the merge command from it.
				string name = MergeObject.getFieldName(pair.Key);

				if (name == WealthKey && pair.Value is Dictionary<string, object>)
				{
					// Everything under wealth is parsed as a change, whatever the outer flag.
					parseDictionary(result, pair.Value as Dictionary<string, object>, true);
					continue;
				}

				Recompense type;
				if (!Enum.TryParse(name, out type) || type == Recompense.none)
				{
					continue;
				}

				Dictionary<string, int> items = result.itemsByType(type);
				if (items != null)
				{
					var values = pair.Value as Dictionary<string, object>;
					if (values == null)
					{
						continue;
					}
					// Items under inventory.by_type are grouped by item type, and each group is
					// read as changes only, whatever the outer flag.
					if (type == Recompense.inventory && values.ContainsKey(ByTypeKey))
					{
						var byType = values[ByTypeKey] as Dictionary<string, object>;
						if (byType != null)
						{
							foreach (var typePair in byType)
							{
								if (typePair.Value is Dictionary<string, object>)
								{
									addItems(items, typePair.Value as Dictionary<string, object>, true);
								}
							}
						}
					}
					else
					{
						addItems(items, values, changesOnly);
					}
				}
				else
				{
					int sign = changeSign(pair.Key, changesOnly);
					if (sign != 0)
					{
						// Example: in a user change, {"+exp": 10} adds 10 to exp when the key
						// reads as Add, and a key read as Set or unmarked is skipped.
						result.add(type, sign * toInt(pair.Value));
					}
				}
			}
		}

		/// <summary>
		/// Изменение состояния пользователя (а не шаблон): есть wealth или ключи с командами слияния
		/// </summary>
		private static bool isUserChange(Dictionary<string, object> dict)
		{
			foreach (var key in dict.Keys)
			{
				// The raw key is tested, so a single command-marked key at the top level switches
				// the whole dictionary to change mode.
				if (key == WealthKey || MergeObject.hasCommandInName(key))
				{
					return true;
				}
			}
			return false;
		}

		private static void addItems(Dictionary<string, int> items, Dictionary<string, object> values, bool changesOnly)
		{
			foreach (var pair in values)
			{
				int sign = changeSign(pair.Key, changesOnly);
				// Nested dictionaries at this level are skipped, as are set or unmarked keys in
				// change mode.
				if (sign != 0 && !(pair.Value is Dictionary<string, object>))
				{
					addItem(items, MergeObject.getFieldName(pair.Key), sign * toInt(pair.Value));
				}
			}
		}

		private static void addItem(Dictionary<string, int> items, string id, int value)
		{
			int count;
			items.TryGetValue(id, out count);
			items[id] = count + value;
		}

		/// <summary>
		/// +1 - прибавка, -1 - списание, 0 - не изменение (установка значения)
		/// </summary>
		private static int changeSign(string key, bool changesOnly)
		{
			// In templates only Remove subtracts; Set and unmarked keys both add their value.
			switch (MergeObject.getMergeCommand(key))
			{
				case MergeObject.MergeCommand.Add:
					return 1;
				case MergeObject.MergeCommand.Remove:
					return -1;
				case MergeObject.MergeCommand.Set:
					return changesOnly ? 0 : 1;
				default:
					return changesOnly ? 0 : 1;
			}
		}

		private static int toInt(object value)
		{
			if (value == null)
			{
				return 0;
			}
			if (value is string)
			{
				double parsed;
				// Strings are parsed with the invariant culture and truncated toward zero: "2.7"
				// gives 2, "-2.7" gives -2, and unparsable text gives 0.
				return double.TryParse((string)value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed) ? (int)parsed : 0;
			}
			// Convert.ToInt32 rounds floating values to the nearest even integer, so 2.5 gives 2.
			// It throws on out-of-range values or types it cannot convert.
			return Convert.ToInt32(value);
		}
	}
}
