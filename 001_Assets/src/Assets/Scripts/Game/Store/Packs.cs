using System.Collections.Generic;

namespace Game.Store
{
	/// <summary>
	/// Файл паков магазина (packs.json): { "objects": { "<id>": { ...пак... } } }
	/// </summary>
	public class Packs
	{
		public Dictionary<string, Pack> objects = new Dictionary<string, Pack>();
	}
}
