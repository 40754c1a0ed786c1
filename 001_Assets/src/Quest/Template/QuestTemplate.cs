/*
 * Quest definition mapped from a JSON file, with a derived sort key, a periodic flag, a tag lookup
 * and a category string taken from the id.
 */
using System.Collections.Generic;
using Game.Auxiliary;
using Game.Requirements;

namespace Game.Quest
{
	public class QuestTemplate : IRequirementsObject
	{
		public string id;
		public string sort_id;
		public bool autostart;
		public bool autocomplete;
		public string region;
		public string picture;
		public string series;
		public int duration;
		public int resurrected_cooldown;
		public List<string> start = new List<string>();
		public string stop;
		public RecompenseHelper rewards;
		public Dictionary<string, int> tags = new Dictionary<string, int>();
		public List<Requirement> reqs = new List<Requirement>();
		public Dictionary<string, GOQuestPhase> nodes = new Dictionary<string, GOQuestPhase>();

		public string sorted_id
		{
			get { return string.IsNullOrEmpty(sort_id) ? id : sort_id; }
		}

		/// <summary>
		/// Any start entry makes the quest periodic, and QuestLibrary then adds a start_time
		/// requirement for it.
		/// </summary>
		public bool isPeriodic
		{
			get
			{
				return start.Count > 0;
			}
		}
		
		public IEnumerator<Requirement> getRequirements()
		{
			return reqs.GetEnumerator();
		}
		
		/// <summary>
		/// Only the key's presence counts; its int value is not read.
		/// </summary>
		public bool hasTag(QuestTags tag)
		{
			return tags != null && tags.ContainsKey(tag.ToString());
		}
		
		/// <summary>
		/// Later matches overwrite earlier ones, so order decides: "ach_daily_1" gives
		/// "backend_daily", and an id matching none gives "special".
		/// </summary>
		public string getQuestType()
		{
			var result = "special";
			if (id.Contains("ach_"))
				result = "achievement";
			if (id.Contains("tutorial_"))
				result = "tutor";
			if (id.Contains("dq_"))
				result = "daily";
			if (id.Contains("daily_"))
				result = "backend_daily";
			if (id.Contains("weekly_"))
				result = "backend_weekly";

			return result;
		}
	}
}
