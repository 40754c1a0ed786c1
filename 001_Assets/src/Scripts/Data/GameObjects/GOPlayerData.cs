/*
 * Defines the data shapes for a player's quest progress, public profile views and ship tech tree.
 * Quests are split into current, on_cooldown and completed maps keyed by string. Profiles form a
 * chain: ProfileId carries the id, ProfileBase adds display and status fields, and
 * ProfileWithMessage and ProfileDetailed extend it. Most "Pie" groups pair a float value with an
 * info object of raw counts, and the nested objects are pre-built so their fields can be read
 * without null checks. The fields with no initializer stay null until assigned.
 */
using System.Collections.Generic;
using Data;
using Data.GameObjects.Tournament;
using Data.Settings;
using Game.Auxiliary;
using Data.GameObjects.Clan;

namespace Data.GameObjects
{
	/// <summary>
	/// Quest progress split by state, each map keyed by string.
	/// </summary>
	public class GOPlayerQuests
	{
		public Dictionary<string, GOPlayerQuest> current = new Dictionary<string, GOPlayerQuest>();
		public Dictionary<string, GOPlayerCooldownQuest> on_cooldown = new Dictionary<string, GOPlayerCooldownQuest>();
		public Dictionary<string, string> completed = new Dictionary<string, string>();
		public Dictionary<string, int> modifiers = new Dictionary<string, int>();
	}

	/// <summary>
	/// A quest in progress: its status, per-node progress and start time.
	/// </summary>
	public class GOPlayerQuest
	{
		public QuestStatus status;
		public Dictionary<string, GOPlayerQuestNode> nodes;
		public long start_quest;
	}

	/// <summary>
	/// A quest waiting out a cooldown, stored as a start time plus a length.
	/// </summary>
	public class GOPlayerCooldownQuest
	{
		public long cooldown_at;
		public int cooldown_duration;

		/// <summary>
		/// Adds the int duration to the long start, so the sum is long; for example cooldown_at
		/// 1000 and cooldown_duration 60 give 1060, in whatever unit cooldown_at uses.
		/// </summary>
		public long cooldown_end_at => this.cooldown_at + this.cooldown_duration;
	}

	/// <summary>
	/// One node of a quest, with its status and per-key results.
	/// </summary>
	public class GOPlayerQuestNode
	{
		public QuestNodeStatus status;
		public string needs_client_actions;
		public Dictionary<string, GOPlayerNodeResult> results;
	}

	/// <summary>
	/// A single result entry under a quest node: whether it is done and a running count.
	/// </summary>
	public class GOPlayerNodeResult
	{
		public bool complete;
		public int count;
	}

	/// <summary>
	/// Root of the profile chain; every profile type inherits this id.
	/// </summary>
	public class ProfileId
	{
		public long id;
	}

	/// <summary>
	/// Shared public profile fields; general is pre-built so its nested pie, heroes and activity
	/// can be read at once.
	/// </summary>
	public class ProfileBase : ProfileId
	{
		public ProfileStatus status;
		public bool locked;
		public bool search_locked;

		public bool show_clan_tag;
		public bool show_vip;

		public string avatar;
		public string name;
		public int rating;
		public string locale;

		public ProfileGeneral general = new ProfileGeneral();
	}

	public class ProfileWithMessage : ProfileBase
	{
		public string message;
	}

	/// <summary>
	/// defenders, private_chat, tech_tree and ban have no initializer and stay null until assigned,
	/// unlike the pre-built clan, pve, pvp and clan_info.
	/// </summary>
	public class ProfileDetailed : ProfileBase
	{
		public int level;
		public ProfileDefenders defenders;
		public GOClanInfo clan = new GOClanInfo();
		public ProfileChatInfo private_chat;
		public ProfilePvE pve = new ProfilePvE();
		public ProfilePvP pvp = new ProfilePvP();
		public ProfileClan clan_info = new ProfileClan();
		public GOTechTree tech_tree;
		public BanProfileInfo ban;
	}

	/// <summary>
	/// Ban details; expired_at is a long timestamp, with is_permanent kept as a separate flag.
	/// </summary>
	public class BanProfileInfo 
	{
		public long expired_at;
		public bool is_permanent;
		public string reason;
	}

	/// <summary>
	/// Whether private chat is open, with a reason and an expiry.
	/// </summary>
	public class ProfileChatInfo
	{
		public bool available;
		public string reason;
		public long expired_at;
	}

	public class ProfileGeneral
	{
		/// <summary>
		/// Four battle categories, each a value plus win and lose counts.
		/// </summary>
		public class Pie
		{
			public BattleItem pvp_ship = new BattleItem();
			public BattleItem pve = new BattleItem();
			public BattleItem tour = new BattleItem();
			public BattleItem pvp_building = new BattleItem();
		}

		public class BattleItem
		{
			public float value;
			public BattleItemInfo info = new BattleItemInfo();
		}

		public class BattleItemInfo
		{
			public int win;
			public int lose;
		}

		/// <summary>
		/// Hero power plus a collected total/value pair.
		/// </summary>
		public class ProfileHeroes
		{
			public float power;

			public TotalValue collected = new TotalValue();
		}

		public class ProfileActivity
		{
			public int hero_task_completed;

			public TotalValue achievements = new TotalValue();
		}

		public Pie pie = new Pie();
		public ProfileHeroes heroes = new ProfileHeroes();
		public ProfileActivity activity = new ProfileActivity();
	}

	/// <summary>
	/// PvE profile stats: a pie for encounters and special events, and progress per region.
	/// </summary>
	public class ProfilePvE
	{
		public class Pie
		{
			public class Encounters
			{
				/// <summary>
				/// Counts of encounters split into main, extra and hard mode.
				/// </summary>
				public class Info
				{
					public int main;
					public int extra;
					public int hard_mode;
				}

				public float value;
				public Info info = new Info();
			}

			public class Special
			{
				public class Info
				{
					public int weekly;
					public int treasure_hunt;
				}

				public float value;
				public Info info = new Info();
			}

			public Encounters encounters = new Encounters();
			public Special special = new Special();
		}

		/// <summary>
		/// Overall progress value plus one value per region id; the region list starts empty.
		/// </summary>
		public class MainProgress
		{
			public class Region
			{
				public string id;
				public float value;
			}

			public float value;
			public List<Region> regions = new List<Region>();
		}

		public Pie pie = new Pie();
		public MainProgress main_progress = new MainProgress();
	}

	public class ProfilePvP
	{
		public class Pie
		{
			public class PvPShip
			{
				/// <summary>
				/// Kills counted separately for each of four ship tiers.
				/// </summary>
				public class Info
				{
					public int pvp_ship_destroyed_tier_1;
					public int pvp_ship_destroyed_tier_2;
					public int pvp_ship_destroyed_tier_3;
					public int pvp_ship_destroyed_tier_4;
				}
					
				public float value;
				public Info info = new Info();
			}

			public class PvPBuilding
			{
				public class Info
				{
					public int taken;
					public int claimed;
				}

				public float value;
				public Info info = new Info();
			}

			public class Tournament
			{
				/// <summary>
				/// How often the player finished in each of the top five places.
				/// </summary>
				public class Info
				{
					public int tour_finish_place_1;
					public int tour_finish_place_2;
					public int tour_finish_place_3;
					public int tour_finish_place_4;
					public int tour_finish_place_5;
				}

				public float value;
				public Info info = new Info();
			}

			public class ClanWars
			{
				public class Info
				{
					public int clan_war_attacks;
					public int clan_war_attack_wins;
					public int clan_war_defends;
					public int clan_war_defend_wins;
				}

				public float value;
				public Info info = new Info();
			}

			public PvPBuilding pvp_building = new PvPBuilding();
			public Tournament tour = new Tournament();
			public PvPShip pvp_ship = new PvPShip();
			public ClanWars clan_wars = new ClanWars();
		}

		/// <summary>
		/// Building hold time plus a total/value pair for holdings.
		/// </summary>
		public class PvPBuildingValues
		{
			public int total_owned_time;

			public TotalValue holding = new TotalValue();
		}

		public class TournamentsValues
		{
			public int successful_attacks;
			public int successful_defends;
		}

		public Pie pie = new Pie();
		public PvPBuildingValues pvp_building = new PvPBuildingValues();
		public TournamentsValues tour = new TournamentsValues();
	}

	public class ProfileClan
	{
		public class Pie
		{
			public class EventData
			{
				/// <summary>
				/// Each counter comes in two fields, an overall one and a "_current" one.
				/// </summary>
				public class EventInfo
				{
					public int complete;
					public int complete_current;
				}


				public float value;
				public EventInfo info = new EventInfo();
			}

			public class BossData
			{
				public class BossInfo
				{
					public int complete;
					public int complete_current;
					public int battle;
					public int battle_current;
				}


				public float value;
				public BossInfo info = new BossInfo();
			}

			public class WarData
			{
				public class WarInfo
				{
					public int wins;
					public int wins_current;
					public int sinks;
					public int sinks_current;
				}

				public float value;
				public WarInfo info = new WarInfo();
			}

			/// <summary>
			/// The @ prefix lets the C# keyword "event" be used as the field name.
			/// </summary>
			public EventData @event = new EventData();
			public BossData boss = new BossData();
			public WarData war = new WarData();
		}

		public Pie pie = new Pie();
	}

	/// <summary>
	/// Defender stats: a win pie per mode, overall battle counts and the defending team with its
	/// weight.
	/// </summary>
	public class ProfileDefenders
	{
		public class Pie
		{
			public class PieItem
			{
				public class Info
				{
					public int battles;
					public int victory;
				}
				public float value;
				public Info info = new Info();
			}

			public PieItem tour = new PieItem();
			public PieItem ship = new PieItem();
			public PieItem clan_wars = new PieItem();
		}

		public class Battles
		{
			public int all;
			public int victory;
		}

		/// <summary>
		/// The team list starts empty, so a profile with no defenders gives an empty list rather
		/// than null.
		/// </summary>
		public class Defenders
		{
			public float weight;
			public List<GOMissionHero> team = new List<GOMissionHero>();
		}

		public Pie pie = new Pie();
		public Battles battles = new Battles();
		public Defenders defenders = new Defenders();
	}

	/// <summary>
	/// A pair of ints, total and value, reused by several profile sections.
	/// </summary>
	public class TotalValue
	{
		public int total;
		public int value;
	}

	/// <summary>
	/// A tech tree: buffs keyed by name, plus the buff being unlocked and the one being upgraded.
	/// </summary>
	public class GOTechTree
	{
		public string ship_name;
		public string ident;
		public Dictionary<string, GOTechTreeBuff> buffs;
		public GOBuffInWork unlocking_buff;
		public GOBuffInWork updating_buff;
	}

	public class GOTechTreeBuff
	{
		public int current_lvl;
		public int max_level;
		public TechTreeBuffStatus status;
	}

	/// <summary>
	/// Holds an int activate_time, unlike the long timestamps used elsewhere in this file.
	/// </summary>
	public class GOBuffInWork
	{
		public int activate_time;
		public string name;
	}
}
