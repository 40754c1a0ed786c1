using System.Collections.Generic;
using Data.GameObjects;
using Game.Auxiliary;
using InventoryTypes = Game.Inventory.Inventory;

namespace Game.Gear
{
	/// <summary>
	/// Уровень (тир) предмета: бонусы, умения книги, рецепт изготовления
	/// </summary>
	public class TierData
	{
		/// <summary>
		/// Изготовление: цена и материалы
		/// </summary>
		public class Craft
		{
			public RecompenseHelper price;
			/// <summary>id материала в инвентаре ("id:тир") : количество</summary>
			public Dictionary<string, int> recipe;

			public List<GearDataWithCount> reciped()
			{
				var result = new List<GearDataWithCount>();
				if (recipe == null)
				{
					return result;
				}
				foreach (var pair in recipe)
				{
					string tier = InventoryTypes.TierId(pair.Key);
					result.Add(new GearDataWithCount
					{
						item_id = InventoryTypes.GeneralId(pair.Key),
						tier = tier == null ? 0 : int.Parse(tier),
						count = pair.Value
					});
				}
				return result;
			}
		}

		public List<ItemAttribute> attributes = new List<ItemAttribute>();
		/// <summary>Коэффициенты веса героя (книги умений)</summary>
		public BookParams w_params = new BookParams();
		/// <summary>Умения, которые даёт книга</summary>
		public Dictionary<string, GOHeroTemplateAbility> skill;
		public Craft craft;
		/// <summary>Цена снятия (камня/книги) с героя</summary>
		public RecompenseHelper extract_price;
		/// <summary>Цена уничтожения надетого</summary>
		public RecompenseHelper destroy_price;
	}
}
