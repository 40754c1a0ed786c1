using System.Collections.Generic;

namespace Game.Store
{
	/// <summary>
	/// Настройки магазина: товары стора платформы, которые запрашиваются у стора
	/// </summary>
	public class StoreConfig
	{
		public List<string> items = new List<string>();
	}
}
