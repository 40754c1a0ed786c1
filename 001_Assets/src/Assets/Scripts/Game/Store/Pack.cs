using System.Collections.Generic;
using Game.Auxiliary;

namespace Game.Store
{
	/// <summary>
	/// Пак магазина (packs.json): что получает игрок и за что
	/// </summary>
	public class Pack
	{
		/// <summary>Товар в сторе платформы (покупка за деньги)</summary>
		public string product_id;
		/// <summary>Цена во внутриигровой валюте</summary>
		public RecompenseHelper price;
		/// <summary>Что получает игрок</summary>
		public RecompenseHelper items;
		public bool is_subscription;
		/// <summary>События, в которые пак продаётся</summary>
		public List<string> event_id;
		public ProductClient client = new ProductClient();
	}
}
