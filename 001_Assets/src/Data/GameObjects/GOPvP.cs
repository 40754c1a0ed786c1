using System;
using System.Collections.Generic;

namespace Data.GameObjects
{
	/// <summary>
	/// Общие данные об атаках на другие корабли
	/// </summary>
	public class PlayerPvp
	{

		/// <summary>
		/// Рейтинг игрока для схватки
		/// Эта величина меняется после схваток на кораблях
		/// Первоначальная величина 2000
		/// При победе сумма увеличивается, при поражении умешшбается
		/// Максимальное отклонение от изначального значения 500
		/// </summary>
		public int rating;
	}

	/// <summary>
	/// Stats and each Rate start as new instances, so counters read 0 rather than null.
	/// </summary>
	public class Defenders
	{
		public List<PlayerHero> team;
		public string message;
		public Stats stats = new Stats();

		public class Stats
		{
			public Rate tour = new Rate();
			public Rate pvp_ships = new Rate();
			public Rate clan_wars = new Rate();

			public class Rate
			{
				public int victory;
				public int battles;
			}
		}
	}

	public class PvPBuildingBattle
	{
		/// <summary>
		/// Probability to checkout holder value for using (Probability_to_attack - CkecoutNumber) instead of Probability_to_attack;
		/// </summary>
		public int probability_attack;
	}


	/// <summary>
	/// updatedOnClient stamps when this data was received. The remaining reward time is counted
	/// from it.
	/// </summary>
	public class PvPBuildingData : Common.IUpdateTimeHolder
	{
		public DateTime updatedOnClient { get; set; }
		/// <summary>
		/// Untyped nested lists; each element must be converted when read.
		/// </summary>
		public List<List<object>> fortify_cost;

		/// <summary>
		/// Building level of fortify. Each fortify mission increases building fortify value(from this param is calculated block probability)
		/// </summary>
		public int fortify_level;
		
		public bool fortify_available;
		public int level;
		public bool locked;
		public bool closed;
		public int time_left_until_reward;
		public ProfileId owner = new ProfileId();

		public PvPBuildingStats stats = new PvPBuildingStats();
		public List<GOMissionHero> troops = new List<GOMissionHero>();
		public string message;

		/// <summary>
		/// Seconds left, minus seconds elapsed since updatedOnClient. E.g. 300 received 120 s ago
		/// gives 180. This goes negative once the time has passed.
		/// </summary>
		public int timeTillRewardOwnerActual
		{
			get { return time_left_until_reward - (int)(DateTime.UtcNow-updatedOnClient).TotalSeconds; }
		}
		/// <summary>
		/// Must match the field name time_left_until_reward exactly. Renaming that field requires
		/// changing this string.
		/// </summary>
		public string triggerFieldName
		{
			get { return "time_left_until_reward"; }
		}

	}

	public class PvPBuildingStats
	{
		public int attacks;
		public int captures;
		public List<ProfileBase> top = new List<ProfileBase>();
	}

	public class PvPBuildingState
	{
		/// <summary>
		/// This field may be skipped in server response
		/// </summary>
		public List<List<object>> pending_rewards;
		public PvPBuildingData building_data;
		public PvPBuildingBattle battle;
	}

	public class PlayerPvPBuildings
	{
		public Dictionary<string, PvPBuildingState> by_id;
	}

	public class PvPShipsGroup
	{
		public Dictionary<string,PvPShip> active;
		public Dictionary<string,PvPShipComplete> completed;
		public string ident;
		public int size;

		/// <summary>
		/// Когда корабль заманят, сколько будет награда
		/// </summary>
		public Game.Auxiliary.RecompenseHelper battle_rewards;
		/// <summary>
		/// Отправка на карту стоило запрошенное колво ресурсов, решаем каких
		/// </summary>
		public Game.Auxiliary.RecompenseHelper battle_price;
		public long start;
		public string started_at;
	}

	public class PvPShip
	{
		public int user_id;
		public string message;
		public List<GOMissionHero> team;
		public string region_id;

		/// <summary>
		/// E.g. region "r1" and user 42 give "pvp_ship_r1_42".
		/// </summary>
		public string shipId { get { return string.Format("{0}_{1}_{2}", "pvp_ship", region_id, user_id); } }
	}

	public class PvPShipComplete
	{
		public string region_id;
	}
}
