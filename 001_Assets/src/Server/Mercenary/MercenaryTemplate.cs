/*
 * Shape of mercenary.json: event timing and coefficients, the required level, and library markets
 * keyed by id, each with a nullable hero weight range and minimum collection value.
 */
using System.Collections.Generic;
using Data.GameObjects;


namespace Game.Mercenary
{
	public class MercenaryTemplate
	{		
		public int subscription_time;

		public int merc_lifetime;

		public List<float> holder_coef_range;

		public float reward_coef;

		public MercCoef merc_coefs;
			
		public int req_level;
		public Dictionary<string, MarketLibInfo> markets;
	}

	public class MercCoef
	{
		public float hire_1;
		public float hire_2;
		public float hire_3;
	}

	public class MarketLibInfo
	{
		public List<int?> hero_reqs;
		public int collection_min;
	}
}
