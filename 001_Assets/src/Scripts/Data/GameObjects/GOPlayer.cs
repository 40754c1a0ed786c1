/*
 * Holds one player's whole game state as public fields. Collections and several sub-objects start
 * as empty instances, but the reference fields left without an initializer (defenders, clan,
 * tech_tree, vip_status, mercs and the rest) stay null until assigned, so readers must check them.
 * Helpers in GOPlayerExtension read heroes, wealth, flags, storage and clan from here.
 */
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Data.GameObjects.Tournament;

namespace Data.GameObjects
{
	public class GOPlayer
	{
		public GOPlayerMissions missions = new GOPlayerMissions();
		public PlayerHeroes heroes = new PlayerHeroes();
		public PlayerWealth wealth = new PlayerWealth();
		public PlayerInventory inventory = new PlayerInventory();
		public PlayerPvp pvp = new PlayerPvp();
		public PlayerPvPBuildings pvp_buildings = new PlayerPvPBuildings();
		public Dictionary<string, PvPShipsGroup> pvp_ships = new Dictionary<string, PvPShipsGroup>();
		public GOPlayerQuests quests = new GOPlayerQuests();
		/// <summary>
		/// Values are plain objects; getGlobalFlag counts an entry as set only when it unboxes to
		/// the int 1.
		/// </summary>
		public Dictionary<string, object> flags = new Dictionary<string, object>();
		public Dictionary<string, float> counters = new Dictionary<string, float>();
		/// <summary>
		/// Read through storageKeyExists and storageValue, which return false or null for a missing
		/// key instead of throwing.
		/// </summary>
		public Dictionary<string, string> storage = new Dictionary<string, string>();
		public PlayerStash stash = new PlayerStash();
		public List<string> tactics = new List<string>();
		public Defenders defenders;
		public HeroTasks hero_tasks;
		public PlayerOffers offers;
		public RegionStates regions;
		public Available avatar;
		public Available custom_messages;
		/// <summary>
		/// clanCanPay reads clan.stash.value directly, so clan must be assigned before that call.
		/// </summary>
		public GOClan clan;
		public Dictionary<string, ProfileBase> game_profile;
		public GOTechTree tech_tree;
		public GOSubscriptions subscriptions;
		public GOTreasureHunt thunt;
		public GOVIPStatus vip_status;
		public GOTournaments tournaments = new GOTournaments();
		public GONewsFeed news_feed;
		public Mercenary mercenary;
		public MercenaryEvent merc_event;
		public MercenaryReward merc_reward;
		public Dictionary<string, PlayerHero> mercs;
		public Dictionary<string, DailyReward> daily_rewards;
		public Dictionary<string, DirectMessage> direct_messages;
		public SchedulerEvents scheduler_events;
		public ServiceOptions service_options;
		public long exp;
		public int level;
		public string nickname;
		public List<string> allowed_packs;
		public Rating rating = new Rating();

		public GOPlayer()
		{
		}
	}
}
