using System.Collections.Generic;

namespace Game.Store
{
	/// <summary>
	/// Шаблон сундука (boosters.json)
	/// </summary>
	public class Booster
	{
		public class Client : ProductClient
		{
			/// <summary>Уровень (тир) предметов в сундуке</summary>
			public int available_item_tiers;
		}

		public string product_id;
		/// <summary>Цена во внутриигровой валюте</summary>
		public Game.Auxiliary.RecompenseHelper price;
		public BoosterTypes type;
		/// <summary>События, в которые сундук продаётся</summary>
		public List<string> event_id;
		public Client client = new Client();
		/// <summary>Выпадает всё из списка</summary>
		public List<BoosterGenerateParameters> all_of;
		/// <summary>Выпадает одно из (ключ - редкость)</summary>
		public Dictionary<string, BoosterGenerateParameters> one_of;
	}
}
