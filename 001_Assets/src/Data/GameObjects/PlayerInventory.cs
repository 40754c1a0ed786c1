using System.Collections.Generic;
using UnityEngine;

namespace Data.GameObjects
{
	/// <summary>
	/// Item entry shared by heroes, soldiers and mission heroes. equipped is an int flag, 1 for
	/// true and 0 for false, not a bool.
	/// </summary>
	public class GearData
	{
		public string item_id;

		/// <summary>
		/// tier is kept as given by the data.
		/// </summary>
		public int tier;
		/// <summary>
		/// 0 - false
		/// 1 - true
		/// </summary>
		public int equipped;
	}
	/// <summary>
	/// Содержит систему учёта предметов пользователя. 
	/// 
	/// Структура by_type[<тип_предмета>] = { <id_предмета_в_шаблоне> : <<Изначальное_количество> - <Колличество_потрачено> }
	/// </summary>
	public class PlayerInventory
	{
		/// <summary>
		/// Показывает сколько предметов изначально было на аккаунте, а также сколько предметов потрачено из этих предметов
		/// </summary>
		public Dictionary<string, Dictionary<string, int>> by_type = new Dictionary<string, Dictionary<string, int>>();
	}
}
