using System.Collections.Generic;
using Data;
using Data.GameObjects;
using Game.Auxiliary;

namespace Game.Store
{
	/// <summary>
	/// Клиентская часть товара магазина (сундука или пака): как его показывать в магазине
	/// </summary>
	public class ProductClient
	{
		/// <summary>Категория магазина (ProductCategory)</summary>
		public string category;
		/// <summary>Товар, который показывается вместо этого</summary>
		public string imitate;
		/// <summary>Порядок товара в категории</summary>
		public int order;
		/// <summary>Картинка товара (пусто - по id товара)</summary>
		public string img_id;
		/// <summary>Цена до скидки</summary>
		public RecompenseHelper full_price;
		public int discount_rate;
		/// <summary>Во сколько раз ячейка товара шире обычной</summary>
		public float width_multi = 1f;
		/// <summary>Шансы выпадения по редкостям (ключ - редкость)</summary>
		public Dictionary<string, string> description;
		public List<SplashData> splashes = new List<SplashData>();
		/// <summary>Товар продаётся ограниченное время</summary>
		public long time_limit;
		/// <summary>Товар только для отладки</summary>
		public bool is_debug;
		/// <summary>Товар продаётся один раз</summary>
		public bool one_time;
		/// <summary>Квест, по которому товар выдаётся бесплатно</summary>
		public string quest_for_free;
		public Position2D glow_pos;
		public Position2D image_size;
		public Position2D image_pos;
	}
}
