/*
 * Loads the faction event tier settings from faction_event.json in writable storage when
 * constructed. The text is parsed into a dictionary without auto-initialised members, then mapped
 * onto FactionEventData, which groups lists of tiers by faction name. FactionEventModel matches
 * these tiers to the server's tier number.
 */
using System.Collections.Generic;
using Common;
using Data;
using Game.Auxiliary;
using Server;

namespace Game.FactionEvent
{
    public class FactionEventSettings
    {
        public class FactionEventData
        {
            public Dictionary<string, List<FactionTierData>> tiers = new Dictionary<string, List<FactionTierData>>();
        }

        public class FactionTierData
        {
            public int tier;
            public List<Game.Requirements.Requirement> reqs;
            /// <summary>
            /// Each list entry is one milestone, mapping goal id to its goal data, in the same
            /// shape as the server's GOFactionTier milestones.
            /// </summary>
            public List<Dictionary<string, FactionMilestoneData>> milestones = new List<Dictionary<string, FactionMilestoneData>>();
        }

        public class FactionMilestoneData
        {
            public int goal;
            public bool done;
            public RecompenseHelper reward;
            public string hero_id;
        }

        public const string FilePath = "faction_event.json";

        public readonly FactionEventData Data = new FactionEventData();

        public FactionEventSettings(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict)
        {
            var data = storage.readText(FilePath);
            var json = jsonToDict.parse(data, autoInitMembers: false);
            // Replaces the initializer's empty instance with whatever asObject produces from the
            // parsed file.
            Data = MergeObjectUtility.asObject<FactionEventData>(json);
        }
    }
}
