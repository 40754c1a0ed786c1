/*
 * Models a player's tournaments, grouped by state into three dictionaries keyed by tournament id:
 * available, active and rewards. Any of the three may be null. The same id can sit in more than
 * one map. getAllTournamentIDs merges the ids, and getAllData gathers one id's entries from all
 * three maps into a GOTournamentAllData. GOUtils.statused ranks the maps to pick a single status.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Settings;
using Game.Auxiliary;

namespace Data.GameObjects.Tournament
{
	public class GOTournamentUser
	{
		public int score;
		public int count;
		public int place;
		public int on_battle;
		public string message;
		public List<List<object>> battle_log;
	}

	public class GOTournaments
	{
		public Dictionary<string, GOTournamentAvalible> available;
		public Dictionary<string, GOTournamentActive> active;
		public Dictionary<string, GOTournamentReward> rewards;

		/// <summary>
		/// Keys are appended in the order available, active, rewards, and Distinct keeps the first
		/// occurrence of each id. For example, ids {a} in available and {a, b} in active give [a,
		/// b].
		/// </summary>
		public List<string> getAllTournamentIDs() {
			var result = new List<string>();
			if(this.available != null) {
				result.AddRange(available.Keys);
			}
			if(this.active != null) {
				result.AddRange(active.Keys);
			}
			if(this.rewards != null) {
				result.AddRange(rewards.Keys);
			}
			return result.Distinct().ToList();
		}

		/// <summary>
		/// Returns null only when the id is in none of the three maps. Otherwise the parts that are
		/// missing stay null in the result. A key present with a null value also yields null for
		/// that part.
		/// </summary>
		public GOTournamentAllData getAllData(string id) {
			var avalible = 	(this.available != null && this.available.ContainsKey(id)) ?
				this.available[id] : null;
			var active = 	(this.active != null && this.active.ContainsKey(id)) ?
				this.active[id] : null;
			var rewards = 	(this.rewards != null && this.rewards.ContainsKey(id)) ?
				this.rewards[id] : null;
			if (avalible == null && active == null && rewards == null) {
				return null;
			}
			var result = new GOTournamentAllData();
			result.available = avalible;
			result.active = active;
			result.rewards = rewards;
			return result;
		}
	}

	public class GOTournamentAvalible
	{
		public long start;
		public TournamentDataRewardsHelper rewards;
		/// <summary>
		/// Stored as an int and turned into TournamentStatus by GOUtils.statused.
		/// </summary>
		public int status;
		public Dictionary<string, GOTournamentUser> users;
	}

	public class GOTournamentReward
	{
		public string instance_id;
		public int place;
		public int rating;
		public RecompenseHelper rewards;
	}

	public class GOTournamentActive
	{
		public string instance_id;
		public long start;
		public Dictionary<string, GOTournamentUser> users;
		public float score;
		public TournamentDataRewardsHelper rewards;
	}

	public class GOTournamentAllData
	{
		public GOTournamentAvalible available;
		public GOTournamentActive active;
		public GOTournamentReward rewards;
	}
}
