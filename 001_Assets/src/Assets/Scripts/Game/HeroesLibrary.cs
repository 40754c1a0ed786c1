/*
 * Loads hero templates, faction templates, enhancement and fuse price tables, stamina settings and
 * client coefficients from JSON files in storage, then answers lookups against them. update() must
 * run before any lookup, because the dictionaries stay null until it does. It reads heroes.json as
 * a catalogue that names per-hero files in a directory, then factions.json the same way, then
 * heroes_client.json, and replaces the stored tables and properties. readFile turns missing or
 * unparsable text into null, and the loops log and skip those files. The price getters return null
 * when a lookup or parse fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Data.GameObjects;
using Game.Auxiliary;

namespace Game
{
	public class HeroesLibrary : IHeroesLibrary
	{
		
		const string LogTag = "HeroesLibrary";
		
		const string HeroesFileName = "heroes.json";
		const string HeroesClientFileName = "heroes_client.json";
		const string FactionsFileName = "factions.json";
		const string BaseEnhanceName = "base";
		const string EnhanceLevelTemplate = "level_{0}";
		
		readonly ILog _log;
		readonly IWritableStorage _storage;
		readonly IJsonToDictionary _jsonToDict;
		
		/// <summary>
		/// Keyed by each hero's ident; _factions is keyed by the faction value's string form.
		/// </summary>
		Dictionary<string, GOHeroTemplate> _heroes;
		Dictionary<string, GOHeroTemplate> _factions;
		
		/// <summary>
		/// Keyed by enhancement level index, where 0 is the "base" entry.
		/// </summary>
		Dictionary<int, Price> enhancePrice;
		/// <summary>
		/// Keyed by gear level as a decimal string; each list holds one price entry per rarity,
		/// indexed by the rarity's integer value.
		/// </summary>
		Dictionary<string, List<object>> fusePrice;

		public HeroesLibrary(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict)
		{
			_log = log;
			_storage = storage;
			_jsonToDict = jsonToDict;
		}

		public int maximumHeroLevel { get; private set; }
		public GOHeroTemplateParams maximumParams { get; private set; }
		
		public int staminaPartRestoreTime { get; private set; }
		public int staminaFreeRestoreTime { get; private set; }
		public int minRestorePrice { get; private set; }
		public int maxRestorePrice { get; private set; }
		public int battleStaminaCost { get; private set; }
		public float hero_min_weight { get; private set; }
		public float hero_w_shrink_coef { get; private set; }
		public float hero_w_increases_coef { get; private set; }
		
		public Dictionary<int, Dictionary<string, float>> enhanceBonuses { get; private set; }
		public Dictionary<int, int> enhanceLevelRequirement { get; private set; }
		public int maxEnhanceLevel { get; private set; }
		public int maxGearLevel { get; private set; }
		
		public float clientMinCoef { get; private set; }
		public float clientMaxCoef { get; private set; }

		public IList<string> heroKeys { get; private set; }
		public int heroesCount { get; private set; }
		public GOHeroTemplateParams defaultParams { get; private set; }

		public Dictionary<string, GOHeroTemplate> factionsParams { get { return _factions; } }

		public Dictionary<string, int> maxStamina { get; private set; }
		
		public GOHeroTemplate heroById(string id)
		{
			GOHeroTemplate res;
			if (_heroes.TryGetValue(id, out res))
				return res;
			
			return null;
		}

		public GOHeroTemplate factionById(string id)
		{
			GOHeroTemplate res;
			if (_factions.TryGetValue(id, out res))
				return res;
			
			return null;
		}

		/// <summary>
		/// Parses the price row for the gear level at the rarity's position; a missing level, a
		/// short row or a failed parse all give null.
		/// </summary>
		public RecompenseHelper getFusePrice(int gearLevel, GOHeroRarity rarity)
		{
			RecompenseHelper res;

			try
			{
				var fuseRecord = fusePrice[gearLevel.ToString()];
				var parser = new RecompenseParser();
				res = parser.parse(fuseRecord[(int) rarity]) as RecompenseHelper;
			}
			catch
			{
				res = null;
			}
			
			return res;
		}

		/// <summary>
		/// Reports the cost of going from enhanceLevel to the next level, so it reads the price
		/// stored under enhanceLevel + 1. Both outputs stay null at or above maxEnhanceLevel, or if
		/// any lookup or parse fails.
		/// </summary>
		public void getEnhancePrice(int enhanceLevel, GOHeroRarity rarity,
			out RecompenseHelper premium, out RecompenseHelper battlePoints)
		{
			premium = battlePoints = null;

			if (enhanceLevel >= maxEnhanceLevel) return;
			var parser = new RecompenseParser();
			
			try
			{
				var data = enhancePrice[enhanceLevel + 1].data;
				var index = (int) rarity;

				premium = parser.parse(data[Recompense.premium.ToString()][index]) as RecompenseHelper;
				battlePoints = parser.parse(data[Recompense.battle_points.ToString()][index]) as RecompenseHelper;
			}
			catch { }
		}
		
		/// <summary>
		/// Spends exp on level-ups while the next level's cumulative threshold gap fits, leaving
		/// the remainder in exp. With level thresholds 0, 100 and 250, level 0 and exp 180: the gap
		/// is 100, giving level 1 and exp 80; the next gap is 150, which is more than 80, so it
		/// stops at level 1 with 80. The loop is capped both by maximumLevel (the hero maximum when
		/// 0 or less) and by the hero's level count.
		/// </summary>
		public void calculateLevel(string heroName, ref int level, ref int exp, int maximumLevel = 0)
		{
			GOHeroTemplate hero = heroById(heroName);
			int expToLevel = 0;
			if (maximumLevel <= 0)
				maximumLevel = maximumHeroLevel;

			while (level + 1 <= maximumLevel && level + 1 < hero.levels.Count)
			{
				expToLevel = hero.levels[level + 1].exp - hero.levels[level].exp;
				
				if(expToLevel > exp)
					break;
				
				level++;
				exp -= expToLevel;
			}
		}

		public void update()
		{
			

			HeroesCatalogue catalogue = readFile<HeroesCatalogue>(HeroesFileName);
			var heroes = new Dictionary<string, GOHeroTemplate>();

			maximumParams = new GOHeroTemplateParams();
			maximumHeroLevel = 0;
			foreach (string heroFile in catalogue.list)
			{
				string filePath = Path.Combine(catalogue.dir, heroFile + ".json");
				GOHeroTemplate hero = readFile<GOHeroTemplate>(filePath);

				if (hero == null)
				{
					_log.LogErrorFormat(LogTag, "Can't read hero from file {0}", filePath);
					
					continue;
				}

				// The first readable hero sets the level cap, and updateMaximum indexes every
				// later hero at that level, so each hero needs at least that many level entries.
				if (maximumHeroLevel == 0)
					maximumHeroLevel = hero.levels.Count - 1;

				heroes.Add(hero.ident, hero);
				updateMaximum(hero);
			}

			updateEnhance(catalogue.enhance);

			FactionsCatalogue factionsCatalogue = readFile<FactionsCatalogue>(FactionsFileName);

			Dictionary<string, GOHeroTemplate> factions = new Dictionary<string, GOHeroTemplate>();
			foreach (string heroFile in factionsCatalogue.list)
			{
				string filePath = Path.Combine(factionsCatalogue.dir, heroFile + ".json");
				GOHeroTemplate hero = readFile<GOHeroTemplate>(filePath);

				if (hero == null)
				{
					_log.LogErrorFormat(LogTag, "Can't read faction from file {0}", filePath);
					continue;
				}

				 // Factions are keyed by faction value, so two files with the same faction make
				 // Add throw.
				 factions.Add(hero.faction.ToString(), hero);
			}

			// New tables are built locally and only then swapped in, so lookups keep the old data
			// until this point.
			_heroes = heroes;
			_factions = factions;
			defaultParams = catalogue.default_params;
			maxStamina = catalogue.stamina.maximum;
			staminaPartRestoreTime = catalogue.stamina.restore_time;
            staminaFreeRestoreTime = catalogue.stamina.free_time_left;
			
			// Zero counts as missing here: it logs an error and falls back to the given default.
			minRestorePrice = getValueOrDefault("min_price", catalogue.stamina.min_price, 3);
			maxRestorePrice = getValueOrDefault("max_price", catalogue.stamina.max_price, 100);
			battleStaminaCost = getValueOrDefault("battle_cost", catalogue.stamina.battle_cost, 25);
			// A zero weight setting also falls back to a default, but without logging.
			hero_min_weight = catalogue.stamina.hero_min_weight != 0 ? catalogue.stamina.hero_min_weight : 145;
			hero_w_shrink_coef = catalogue.stamina.hero_w_shrink_coef != 0 ? catalogue.stamina.hero_w_shrink_coef : 4306f;
			hero_w_increases_coef = catalogue.stamina.hero_w_increases_coef != 0f ? catalogue.stamina.hero_w_increases_coef : 82f;
			
			updateFuseData(catalogue);

			
			heroKeys = new List<string>(_heroes.Keys);
			heroesCount = _heroes.Count;


			
			HeroesClient heroClient = readFile<HeroesClient>(HeroesClientFileName);
			// Without a client section the coefficients default to the range 0 to 1.
			clientMinCoef = heroClient.client != null ? heroClient.client.minCoef : 0;
			clientMaxCoef = heroClient.client != null ? heroClient.client.maxCoef : 1;
		}

		/// <summary>
		/// Grows maximumParams to the largest d, hp and crit at the maximum level, and the largest
		/// pr from base parameters, across all heroes seen so far.
		/// </summary>
		void updateMaximum(GOHeroTemplate hero)
		{
			maximumParams.d = Math.Max(maximumParams.d, hero.levels[maximumHeroLevel].d);
			maximumParams.hp = Math.Max(maximumParams.hp, hero.levels[maximumHeroLevel].hp);
			maximumParams.crit = Math.Max(maximumParams.crit, hero.levels[maximumHeroLevel].crit);
			maximumParams.pr = Math.Max(maximumParams.pr, hero.parameters.pr);
		}

		int getValueOrDefault(string name, int value, int defaultValue)
		{
			if (value != 0)
				return value;
			_log.LogError(LogTag, name + " is 0");
			return defaultValue;
		}

		void updateEnhance(Dictionary<string, Enhance> enhanceDictionary)
		{
			enhanceBonuses = new Dictionary<int, Dictionary<string, float>>();
			enhancePrice = new Dictionary<int, Price>();
			enhanceLevelRequirement = new Dictionary<int, int>();
			// A dictionary with N entries gives levels 0 to N-1; the entries must be named "base",
			// "level_1" and so on up to "level_{N-1}", or the lookup below throws.
			maxEnhanceLevel = enhanceDictionary.Count - 1;

			for (int levelIndex = 0; levelIndex <= maxEnhanceLevel; levelIndex++)
			{
				string levelIdent = levelIndex == 0 ? BaseEnhanceName : string.Format(EnhanceLevelTemplate, levelIndex);
				var enhanceData = enhanceDictionary[levelIdent];
				enhancePrice[levelIndex] = enhanceData.price;
				enhanceBonuses[levelIndex] = enhanceData.coef_by_level;

				// Only a hero_level requirement counts; a level without one gets requirement 0.
				var requirement =
					Utils.find(enhanceData.reqs, reqs => reqs.entity == Requirements.Requirement.Entity.hero_level);
				
				enhanceLevelRequirement[levelIndex] = requirement == null ? 0 : requirement.value;
			}
		}

		void updateFuseData(HeroesCatalogue heroesCatalogue)
		{
			fusePrice = heroesCatalogue.gear.price.data;
				
			// Keys must parse as integers or int.Parse throws.
			List<int> fuseKeys = new List<string>(fusePrice.Keys).ConvertAll<int>(int.Parse);

			if (fuseKeys.Count != 0)
			{
				fuseKeys.Sort();
				// The highest key minus one is the cap: keys "1", "2" and "5" give maxGearLevel 4.
				maxGearLevel = fuseKeys[fuseKeys.Count - 1] - 1;
			}
			else
			{
				maxGearLevel = 0;
			}
		}
		
		T readFile<T>(string fileName) where T : class, new()
		{
			string data = _storage.readText(fileName);
			if (string.IsNullOrEmpty(data))
			{
				_log.LogError(LogTag, string.Format("Can't read data from file {0}", fileName));
				return null;
			}


			try
			{
				return _jsonToDict.parse(data).asObject<T>();
			}
			catch
			{
				return null;
			}
		}
	}
}
