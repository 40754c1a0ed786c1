/*
 * Turns tournament reward data into a map from place to reward. The parser accepts a dictionary
 * keyed by a place or a "from-to" range, or a list of [from, to, reward] entries. add expands each
 * range into one entry per place.
 */
using System.Collections.Generic;
using Common;
using Game.Auxiliary;

namespace Data.GameObjects.Tournament
{
	/// <summary>
	/// Награды турнира по местам. Сервер присылает их по местам или диапазонам мест:
	/// { "1": награда, "2-5": награда } или [[1, 1, награда], [2, 5, награда]];
	/// parsed - награда каждого места
	/// </summary>
	[CustomParser(typeof(TournamentDataRewardsHelper.Parser))]
	public class TournamentDataRewardsHelper
	{
		public class Parser : ICustomParser
		{
			public object parse(object data)
			{
				var result = new TournamentDataRewardsHelper();
				var recompenseParser = new RecompenseParser();

				var dict = data as Dictionary<string, object>;
				if (dict != null)
				{
					foreach (var pair in dict)
					{
						// The key "2-5" gives from 2 and to 5, and the key "1" gives from = to =
						// 1. A key whose first part is not a number is skipped.
						string[] range = MergeObject.getFieldName(pair.Key).Split('-');
						int from, to;
						if (!int.TryParse(range[0], out from))
						{
							continue;
						}
						if (range.Length < 2 || !int.TryParse(range[1], out to))
						{
							to = from;
						}
						result.add(from, to, recompenseParser.parse(pair.Value));
					}
				}

				var list = data as List<object>;
				if (list != null)
				{
					foreach (var item in list)
					{
						var entry = item as List<object>;
						if (entry == null || entry.Count < 3)
						{
							continue;
						}
						// Entries with fewer than three items are skipped. Convert.ToInt32 throws
						// on values it cannot convert.
						result.add(System.Convert.ToInt32(entry[0]), System.Convert.ToInt32(entry[1]), recompenseParser.parse(entry[2]));
					}
				}
				return result;
			}
		}

		/// <summary>место : награда</summary>
		public Dictionary<int, RecompenseHelper> parsed = new Dictionary<int, RecompenseHelper>();

		private void add(int from, int to, RecompenseHelper recompense)
		{
			// A null reward adds nothing. A later range overwrites places it shares with an
			// earlier one, and a from greater than to adds no places.
			if (recompense == null)
			{
				return;
			}
			for (int place = from; place <= to; place++)
			{
				parsed[place] = recompense;
			}
		}
	}
}
