/*
 * Plain data containers for hero and faction settings. They hold only public fields, and
 * collections and nested objects start empty rather than null, so a new instance can be read
 * without null checks.
 */
using System.Collections.Generic;
using Game.Requirements;
using Data.GameObjects;

namespace Game
{
	class HeroesCatalogue
	{
		public string dir = string.Empty;
		public List<string> list = new List<string>();
		public GOHeroTemplateParams default_params = new GOHeroTemplateParams();
		public Stamina stamina = new Stamina();
		/// <summary>
		/// Enhance entries keyed by string, each holding requirements, a coefficient per level key
		/// and a price.
		/// </summary>
		public Dictionary<string, Enhance> enhance = new Dictionary<string, Enhance>();
		public GearConfig gear = new GearConfig();
	}

    class HeroesClient
	{
		public ClientConfig client = new ClientConfig();
    }

	/// <summary>
	/// A pair of float bounds; no code here reads them.
	/// </summary>
	class ClientConfig
	{
		public float minCoef;
		public float maxCoef;
	}

	class FactionsCatalogue
	{
		public string dir = string.Empty;
		public List<string> list = new List<string>();
	}

	class Stamina
	{
		public int restore_time;
		public int free_time_left;
		public int min_price;
		public int max_price;
		public int battle_cost;
		public int hero_min_weight;
		public int hero_w_shrink_coef;
		public float hero_w_increases_coef;
		/// <summary>
		/// Maximum values keyed by string.
		/// </summary>
		public Dictionary<string, int> maximum = new Dictionary<string, int>();
	}

	class GearConfig
	{
		public Price price = new Price();
	}

	public class Price
	{
		/// <summary>
		/// Maps each string key to a list of untyped values.
		/// </summary>
		public Dictionary<string, List<object>> data = new Dictionary<string, List<object>>();
	}

	class Enhance
	{
		public List<Requirement> reqs = new List<Requirement>();
		public Dictionary<string, float> coef_by_level = new Dictionary<string, float>();
		public Price price = new Price();
	}
}
