using System.Collections.Generic;

namespace Data.Settings
{
	/// <summary>
	/// Карта экранов: группа -> сцены экранов (Resources/Settings/scene_map)
	/// </summary>
	public class SceneMap
	{
		public Dictionary<string, List<MappedScene>> map = new Dictionary<string, List<MappedScene>>();
	}
}
