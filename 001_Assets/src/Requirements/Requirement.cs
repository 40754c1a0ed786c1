/*
 * A single requirement: which entity it tests, the comparison token, and the items and value the
 * token applies to. The CustomParser attribute ties it to RequirementsParser, which QuestLibrary
 * uses to build lists of these.
 */
using System.Collections.Generic;
using Common;

namespace Game.Requirements
{
	[CustomParser(typeof(RequirementsParser))]
	public class Requirement
	{
		public enum Entity
		{
			level,
			exp,
			premium,
			gold,
			inventory,
			flag,
			no_flag,
			nodes,
			quest_complete,
			start_time,
			episode_complete,
			node_init_complete,
			counter,
			total_hero_weight,
			global_rating,
			available_quest_with_tags,
			not_available_quest_with_tags,
			pvp_building_captured,
			quest_with_tag_and_status,
			vip_status,
			vip_points,
			forever_vip_status,
			hero_open,
			hero_available,
			daily_reward,
			daily_reward_owned,
			hero_upgrade,
			hero_level,
			matchmaking_rating,
			tournament_join_available,
			hero_task_complete,
			hero_count,
			hero_faction_count,
			hero_rarity_count,
			hero_task_with_class,
			tour_place,
			regdate,
			stash_exists,
			stash_value,
			treasure_hunt_max_level,
			tech_tree_level,
			cmd_level,
		}

		public enum Token
		{
			/// <summary>
			/// First member, so a default token is Unknown.
			/// </summary>
			Unknown,
			Less,
			LessEqual,
			Equal,
			NotEqual,
			More,
			MoreEqual,
			Add,
			Has,
			OneOf,
			And,
			Or,
			All,
		}
		
		/// <summary>
		/// The meaning of items and value depends on entity; QuestLibrary's start_time requirement,
		/// for example, puts weekdays in items and the duration in value.
		/// </summary>
		public Entity entity;
		public Token token;
		public List<string> items;
		public int value;
	}
}
