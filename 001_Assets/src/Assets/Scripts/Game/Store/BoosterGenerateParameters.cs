using System.Collections.Generic;

namespace Game.Store
{
	/// <summary>
	/// Параметры выпадения из сундука: сколько (amount = [min, max]) и каких героев
	/// </summary>
	public class BoosterGenerateParameters
	{
		public class Column
		{
			/// <summary>Колонка таблицы героев (редкость)</summary>
			public string column_name;
		}

		public class Hero
		{
			public Column hero_id;
		}

		public List<int> amount;
		public Hero hero;
	}
}
