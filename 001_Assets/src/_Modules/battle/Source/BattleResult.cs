/*
 * Plain data holders for a battle's outcome: the main BattleResult plus building, tournament and
 * boss sub-results. BattleModel.battleFinish writes the win flag, killed enemies, reason and hero
 * stamina into it, and the other fields carry rewards, progress and battle statistics.
 */
using System.Collections.Generic;
using Game.Auxiliary;
using Server.Auxiliary;
using Game.Mission;
using Data.GameObjects;

namespace Game.Battle
{
	public class BuildingResult
	{
		public int buildingOverallTime;
		public int buildingTimeBeforeBattle;
		public int buildingTimeAfterBattle;
	}

	public class TournamentResult
	{
		public int attackerPlaceBeforeBattle;
		public int attackerPlaceAfterBattle;
		public int defenderPlaceBeforeBattle;
	}

	public class BossResult
	{
		public int initialValue;
		public int currentValue;
		public int maxValue;
	}

	public class BattleResult : IBattleResult
	{
		public BattleResult()
		{
		}

		public bool resultDataReceived = false;

		public BattleType battleType { get; set; }
		public List<PlayerHero> heroesBeforeBattle { get; set; }
		public List<PlayerHero> heroesAfterBattle { get; set; }
		public bool isWin { get; set; }
		/// <summary>
		/// Filled by BattleModel.battleFinish with indices counted among enemies only, not hero
		/// list positions.
		/// </summary>
		public int [] killedEnemies { get; set; } //номера врагов
		/// <summary>
		/// Defaults to Finish, which is also battleFinish's default reason.
		/// </summary>
		public BattleReason reason = BattleReason.Finish;
		public ProgressRelative progress { get; set; }
		public RecompenseHelper rewards { get; set; } //награда
		public RecompenseHelper rewardsAdditional { get; set; } //дополнительная награда, например, охотничьи артефакты
		/// <summary>
		/// Keyed by hero name; battleFinish replaces the dictionary on every call.
		/// </summary>
		public Dictionary<string, float> heroesStamina { get; set; } //список измененной стамины
		public TournamentResult tournamentResult { get; set; }
		public BuildingResult buildingResult { get; set; }
		public BossResult bossResult { get; set; }
		/// <summary>
		/// Created with the result, so it is never null unless assigned.
		/// </summary>
		public BattleResultExtendedParams extended_params { get; set; } = new BattleResultExtendedParams();
		public RecompenseHandle resultRecompense{ get; set;}

        //stat data
        
        public int qteWinCount {get; set;}          //количество удачных пассивок
        public int qteFreeAttackCount {get; set;}   //количество удачных ик
        public int dmg {get; set;}                  //урон
        public int dmg_taken {get; set;}            //полученный урон
        public int heal {get; set;}                 //вампиризм
        public int[] enemy_killed {get; set;}       //убитые враги (количество за раунд)
        public int[] team_killed {get; set;}        //потеренные солдаты (индексы)
        public int flawless_victory {get; set;}     //безупречная победа
        public int enemySetKilled {get; set;}       //убитые враги за сет
        public int turn_count {get; set;}           //количество ходов в битве
    }
}
