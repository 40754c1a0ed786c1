/*
 * Episode data for a mission. GOLevelObject is the episode template with its actions, troop and
 * settings. GOLevelObjectState is the per-player state with enemies and a level.
 * LevelObjectWrapper pairs the two under an id with a Locked, Active or Finished state.
 * getNextEpisodeKeys collects the next-episode keys named by all of an episode's actions.
 */
using System.Collections.Generic;

namespace Data.GameObjects
{
	public class GOLevelObject
	{
		public string id;

		public string type;

		public string submission_id;

		public Dictionary<string, GOLevelObjectAction> actions;

		public List<GOLevelSoldier> troop;

		public bool enabled;

		public bool finished;

		public int level;
		
		public int max_level;

		public string battle_arena;

		public string vip_multiplier_type;

		/// <summary>
		/// Battle difficulty level. The higher it is, the stronger enemies. Acts as a multiplier for enemies levels.
		/// Correct values: 0,1,2,3,..
		/// </summary>
		public int battle_difficulty;

		public string player_avatar;

		public string player_name;
	}

	public class GOLevelObjectState
	{
		public List<GOMissionHero> enemy;

		public int level;
	}

	public class LevelObjectWrapper
	{
		public enum State
		{
			Locked,
			Active,
			Finished
		}

		public string id;

		public State state;

		public GOLevelObject levelObjectTemplate;

		public GOLevelObjectState levelObject;
	}

	public static class GOLevelObjectExtensions
	{
		/// <summary>
		/// Joins every action's next list in dictionary enumeration order and keeps duplicates. For
		/// example, actions with next [e2, e3] and [e3] give e2, e3, e3. A null actions map or a
		/// null next list is skipped, so the result is never null, but a null action value throws.
		/// </summary>
		public static IList<string> getNextEpisodeKeys(this GOLevelObject episode)
		{
			var result = new List<string>();
			if (episode.actions == null)
				return result;
			foreach (var action in episode.actions) {
				var actionNextEpisodes = action.Value.next;
				if (actionNextEpisodes == null)
					continue;
				result.AddRange(actionNextEpisodes);
			}
			return result;
		}
	}
}
