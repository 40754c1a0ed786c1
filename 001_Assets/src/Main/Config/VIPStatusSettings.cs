/*
 * Loads VIP status settings from vip_status.json and rebuilds the parts that plain deserialization
 * does not produce. The parsed dictionary is first mapped onto VIPStatusData. The constructor then
 * revisits the raw data for the "collection" and "payments" elements: it rebuilds each level's
 * requirement list with RequirementsParser, builds CardBonuses objects, and drops the first entry
 * of the bonus lists.
 */
using System;
using System.Collections.Generic;
using Common;
using Game.Requirements;
using UnityEngine;
using Random=UnityEngine.Random;

namespace Game.VIPStatus
{
	public class VIPStatusSettings
	{
		private const string FilePath = "vip_status.json";

		public readonly VIPStatusData Data = new VIPStatusData();
		public class VIPStatusData
		{
			public VIPStatusDataObj objects;
		}

		public class VIPStatusDataObj
		{
			public VIPStatusDataElement collection;
			public VIPStatusDataElement payments;
		}

		public class VIPStatusDataElement
		{
			public List<List<Requirement>> level_reqs;
			public List<float> currency_bonus;
			public List<BonusesHelper.CardBonuses> card_bonus;

			/// <summary>
			/// Number of levels is taken from level_reqs, so the bonus lists are expected to line
			/// up with it after the trimming in parseRequirementActions.
			/// </summary>
			public int levelsCount
			{
				get { return level_reqs.Count; }
			}
		}
		
		public VIPStatusSettings(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict)
		{
			var text = storage.readText(FilePath);
			var dict = jsonToDict.parse(text);
			
            Data = dict.asObject<VIPStatusData>();
            parseActions(dict, Data);
		}

        void parseActions(Dictionary<string, object> dict, VIPStatusData data)
        {
            parseRequirementActions(dict, "objects.collection", data.objects.collection);
			parseRequirementActions(dict, "objects.payments", data.objects.payments);
        }
		
		void parseRequirementActions(Dictionary<string, object> dict, string path, VIPStatusDataElement element)
        {
            // When the path is absent, the element keeps whatever deserialization produced.
            var level_reqs_dict = dict.firstByPath<Dictionary<string, object>>(path);
            if (level_reqs_dict != null)
            {
                var splitLists = level_reqs_dict["level_reqs"] as List<object>;
                for (int i = 0; i < splitLists.Count; i++)
                {
					var split = splitLists[i] as List<object>;
					var reqInfoList = new List<List<object>>();
					for (int j = 0; j < split.Count; j++)
						reqInfoList.Add(split[j] as List<object>);
					// Assigns by index instead of adding, so level_reqs must already hold at least
					// as many entries as the raw list.
					element.level_reqs[i] = RequirementsParser.parseList(reqInfoList);
                }

                element.card_bonus = new List<BonusesHelper.CardBonuses>();
				var cardBonuses = level_reqs_dict["card_bonus"] as List<object>;
				// Starts at 1, so the first raw entry is dropped; a raw list of 4 entries yields 3
				// CardBonuses.
				for (int i = 1; i < cardBonuses.Count; i++)
                {
                    Dictionary<string, object> cardBonus = cardBonuses[i] as Dictionary<string, object>;
                    element.card_bonus.Add(new BonusesHelper.CardBonuses(cardBonus));
                }

                // Drops the first currency bonus, the same trimming as the card bonus list above.
                element.currency_bonus.RemoveAt(0);
            }
        }
	}
}
