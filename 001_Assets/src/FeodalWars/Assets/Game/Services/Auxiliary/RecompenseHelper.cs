/*
 * Holds a reward or price as nine integer amounts plus five id-to-value dictionaries, and provides
 * arithmetic over them. Dictionary types are reached through itemsByType and integer types through
 * byType and add, so most methods switch on the Recompense enum. The copy constructor, multiply,
 * Abs and + return new objects and leave their operands untouched; + returns null only for two
 * nulls. The copy constructor replaces null dictionaries with empty ones, so derived results never
 * hold a null dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common;

namespace Game.Auxiliary
{
	/// <summary>
	/// Награда или цена: валюты, опыт, предметы, опыт и улучшения героев.
	/// Имена полей совпадают с именами Recompense
	/// </summary>
	[CustomParser(typeof(RecompenseParser))]
	public class RecompenseHelper
	{
		public enum RoundStrategy
		{
			/// <summary>до целого</summary>
			RoundToZero,
			/// <summary>до десятков</summary>
			RoundToTen
		}

		public int gold;
		public int premium;
		public int vip_points;
		public int exp;
		public int battle_points;
		public int autobattle_points;
		public int clan_points;
		public int clan_rating;
		public int tech_points;

		/// <summary>id героя (карты) : опыт</summary>
		public Dictionary<string, int> hero_exp = new Dictionary<string, int>();
		/// <summary>id предмета : количество</summary>
		public Dictionary<string, int> inventory = new Dictionary<string, int>();
		/// <summary>id героя : уровень</summary>
		public Dictionary<string, int> level_up = new Dictionary<string, int>();
		/// <summary>id героя : уровень улучшения</summary>
		public Dictionary<string, int> enhancement = new Dictionary<string, int>();
		/// <summary>id героя : уровень снаряжения</summary>
		public Dictionary<string, int> gear_level = new Dictionary<string, int>();

		/// <summary>
		/// Dictionaries start empty from their field initializers; RecompenseParser builds rewards
		/// from this form.
		/// </summary>
		public RecompenseHelper()
		{
		}

		/// <summary>
		/// Награда ничего не содержит
		/// </summary>
		public bool isListEmpty
		{
			// True only when getInfo finds nothing claimable and no clan_rating. Example: a reward
			// holding only inventory {a:0} is empty, while one holding only clan_rating 5 is not.
			get { return this.getInfo().isEmpty; }
		}

		/// <summary>
		/// Dereferences source without a check, so a null source throws; the + operator tests for
		/// null before calling it.
		/// </summary>
		public RecompenseHelper(RecompenseHelper source)
		{
			gold = source.gold;
			premium = source.premium;
			vip_points = source.vip_points;
			exp = source.exp;
			battle_points = source.battle_points;
			autobattle_points = source.autobattle_points;
			clan_points = source.clan_points;
			clan_rating = source.clan_rating;
			tech_points = source.tech_points;
			// Each dictionary is rebuilt with new Dictionary, so later edits to the copy's entries
			// do not reach source. A null source dictionary becomes an empty one.
			hero_exp = copy(source.hero_exp);
			inventory = copy(source.inventory);
			level_up = copy(source.level_up);
			enhancement = copy(source.enhancement);
			gear_level = copy(source.gear_level);
		}

		/// <summary>
		/// Значение награды данного типа (для словарей - сумма)
		/// </summary>
		public int byType(Recompense type)
		{
			// Dictionary types report the sum of their values; for example, inventory {a:2, b:3}
			// gives 5. none and any unlisted value give 0.
			switch (type)
			{
				case Recompense.gold:
					return gold;
				case Recompense.premium:
					return premium;
				case Recompense.vip_points:
					return vip_points;
				case Recompense.exp:
					return exp;
				case Recompense.battle_points:
					return battle_points;
				case Recompense.autobattle_points:
					return autobattle_points;
				case Recompense.clan_points:
					return clan_points;
				case Recompense.clan_rating:
					return clan_rating;
				case Recompense.tech_points:
					return tech_points;
				case Recompense.hero_exp:
					return sum(hero_exp);
				case Recompense.inventory:
					return sum(inventory);
				case Recompense.level_up:
					return sum(level_up);
				case Recompense.enhancement:
					return sum(enhancement);
				case Recompense.gear_level:
					return sum(gear_level);
			}
			return 0;
		}

		/// <summary>
		/// Задаёт значение валюты данного типа
		/// </summary>
		public void byType(Recompense type, int value)
		{
			// Only the nine integer types can be set. Dictionary types and none are ignored
			// without error.
			switch (type)
			{
				case Recompense.gold:
					gold = value;
					break;
				case Recompense.premium:
					premium = value;
					break;
				case Recompense.vip_points:
					vip_points = value;
					break;
				case Recompense.exp:
					exp = value;
					break;
				case Recompense.battle_points:
					battle_points = value;
					break;
				case Recompense.autobattle_points:
					autobattle_points = value;
					break;
				case Recompense.clan_points:
					clan_points = value;
					break;
				case Recompense.clan_rating:
					clan_rating = value;
					break;
				case Recompense.tech_points:
					tech_points = value;
					break;
			}
		}

		/// <summary>
		/// Умножает валюты, отмеченные в mask ненулевым значением, на coef
		/// </summary>
		public RecompenseHelper multiply(float coef, RecompenseHelper mask, RoundStrategy strategy)
		{
			// Starts from a full copy, so dictionaries pass through unchanged and only integer
			// fields are scaled. Example: gold 125, coef 1.5 and mask.gold 1 give 187.5, rounded
			// to 188, or 190 with RoundToTen. With mask.gold 0, gold stays 125.
			var result = new RecompenseHelper(this);
			result.gold = mask.gold != 0 ? round(gold * coef, strategy) : gold;
			result.premium = mask.premium != 0 ? round(premium * coef, strategy) : premium;
			result.vip_points = mask.vip_points != 0 ? round(vip_points * coef, strategy) : vip_points;
			result.exp = mask.exp != 0 ? round(exp * coef, strategy) : exp;
			result.battle_points = mask.battle_points != 0 ? round(battle_points * coef, strategy) : battle_points;
			result.autobattle_points = mask.autobattle_points != 0 ? round(autobattle_points * coef, strategy) : autobattle_points;
			result.clan_points = mask.clan_points != 0 ? round(clan_points * coef, strategy) : clan_points;
			result.clan_rating = mask.clan_rating != 0 ? round(clan_rating * coef, strategy) : clan_rating;
			result.tech_points = mask.tech_points != 0 ? round(tech_points * coef, strategy) : tech_points;
			return result;
		}

		/// <summary>
		/// Копия с модулями значений (списание показывается как награда)
		/// </summary>
		public RecompenseHelper Abs()
		{
			// Each value maps to its magnitude, so gold -50 becomes 50; Math.Abs throws
			// OverflowException for int.MinValue.
			var result = new RecompenseHelper(this);
			result.gold = Math.Abs(gold);
			result.premium = Math.Abs(premium);
			result.vip_points = Math.Abs(vip_points);
			result.exp = Math.Abs(exp);
			result.battle_points = Math.Abs(battle_points);
			result.autobattle_points = Math.Abs(autobattle_points);
			result.clan_points = Math.Abs(clan_points);
			result.clan_rating = Math.Abs(clan_rating);
			result.tech_points = Math.Abs(tech_points);
			// No null check is needed here: result's dictionaries come from the copy constructor,
			// which never leaves them null.
			absValues(result.hero_exp);
			absValues(result.inventory);
			absValues(result.level_up);
			absValues(result.enhancement);
			absValues(result.gear_level);
			return result;
		}

		public static RecompenseHelper operator +(RecompenseHelper left, RecompenseHelper right)
		{
			// Null operands act as zero: null + null is null, and null + x or x + null is a copy
			// of x, never x itself.
			if (left == null)
			{
				return right == null ? null : new RecompenseHelper(right);
			}
			var result = new RecompenseHelper(left);
			if (right == null)
			{
				return result;
			}
			result.gold += right.gold;
			result.premium += right.premium;
			result.vip_points += right.vip_points;
			result.exp += right.exp;
			result.battle_points += right.battle_points;
			result.autobattle_points += right.autobattle_points;
			result.clan_points += right.clan_points;
			result.clan_rating += right.clan_rating;
			result.tech_points += right.tech_points;
			// Keys from either side survive and shared keys add; for example, {a:2} + {a:3, b:1}
			// gives {a:5, b:1}.
			addValues(result.hero_exp, right.hero_exp);
			addValues(result.inventory, right.inventory);
			addValues(result.level_up, right.level_up);
			addValues(result.enhancement, right.enhancement);
			addValues(result.gear_level, right.gear_level);
			return result;
		}

		/// <summary>
		/// Ненулевые количества валют через пробел ("" для null) - цена на кнопке
		/// </summary>
		public static string amountsText(RecompenseHelper price)
		{
			if (price == null)
			{
				return string.Empty;
			}
			var parts = new List<string>();
			// Types are visited in Recompense declaration order. Dictionary types contribute their
			// sums and zeros are skipped, so a reward of only gold 100 gives "100" and an empty
			// reward gives an empty string.
			foreach (Recompense type in Enum.GetValues(typeof(Recompense)))
			{
				if (type != Recompense.none && price.byType(type) != 0)
				{
					parts.Add(price.byType(type).ToString());
				}
			}
			return string.Join(" ", parts);
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			foreach (Recompense type in Enum.GetValues(typeof(Recompense)))
			{
				// Dictionary types list every entry, even zero ones, as inventory[booster_1]:2.
				// Integer types appear only when nonzero, as gold:100. The trailing space is
				// trimmed at the end.
				Dictionary<string, int> items = itemsByType(type);
				if (items != null)
				{
					foreach (var pair in items)
					{
						builder.AppendFormat("{0}[{1}]:{2} ", type, pair.Key, pair.Value);
					}
				}
				else if (type != Recompense.none && byType(type) != 0)
				{
					builder.AppendFormat("{0}:{1} ", type, byType(type));
				}
			}
			return builder.ToString().TrimEnd();
		}

		/// <summary>
		/// Словарь награды данного типа или null, если тип - число
		/// </summary>
		public Dictionary<string, int> itemsByType(Recompense type)
		{
			// Returns the live dictionary, not a copy; RecompenseParser writes into it directly.
			switch (type)
			{
				case Recompense.hero_exp:
					return hero_exp;
				case Recompense.inventory:
					return inventory;
				case Recompense.level_up:
					return level_up;
				case Recompense.enhancement:
					return enhancement;
				case Recompense.gear_level:
					return gear_level;
			}
			return null;
		}

		/// <summary>
		/// Прибавляет value к числу данного типа
		/// </summary>
		public void add(Recompense type, int value)
		{
			// Mirrors the setter: dictionary types and none are ignored.
			switch (type)
			{
				case Recompense.gold:
					gold += value;
					break;
				case Recompense.premium:
					premium += value;
					break;
				case Recompense.vip_points:
					vip_points += value;
					break;
				case Recompense.exp:
					exp += value;
					break;
				case Recompense.battle_points:
					battle_points += value;
					break;
				case Recompense.autobattle_points:
					autobattle_points += value;
					break;
				case Recompense.clan_points:
					clan_points += value;
					break;
				case Recompense.clan_rating:
					clan_rating += value;
					break;
				case Recompense.tech_points:
					tech_points += value;
					break;
			}
		}

		private static int round(float value, RoundStrategy strategy)
		{
			switch (strategy)
			{
				case RoundStrategy.RoundToTen:
					// Example: 187.5 becomes 18.75, rounds to 19, then 190. 15 becomes 1.5, which
					// rounds away from zero to 2, then 20.
					return (int)Math.Round(value / 10f, MidpointRounding.AwayFromZero) * 10;
				default:
					// Rounds to the nearest integer with halves away from zero: 2.5 gives 3 and
					// -2.5 gives -3.
					return (int)Math.Round(value, MidpointRounding.AwayFromZero);
			}
		}

		private static int sum(Dictionary<string, int> items)
		{
			// A null dictionary sums to 0.
			int result = 0;
			if (items != null)
			{
				foreach (var pair in items)
				{
					result += pair.Value;
				}
			}
			return result;
		}

		private static Dictionary<string, int> copy(Dictionary<string, int> items)
		{
			return items == null ? new Dictionary<string, int>() : new Dictionary<string, int>(items);
		}

		private static void addValues(Dictionary<string, int> target, Dictionary<string, int> source)
		{
			if (source == null)
			{
				return;
			}
			foreach (var pair in source)
			{
				int value;
				// A missing key leaves value at 0, so new keys are inserted with the source
				// amount.
				target.TryGetValue(pair.Key, out value);
				target[pair.Key] = value + pair.Value;
			}
		}

		private static void absValues(Dictionary<string, int> items)
		{
			// Keys are copied to a list first so the dictionary is not written while its own key
			// collection is being enumerated.
			foreach (var key in new List<string>(items.Keys))
			{
				items[key] = Math.Abs(items[key]);
			}
		}
	}
}
