using System.Collections.Generic;

namespace Data.Settings
{
	/// <summary>
	/// Экран: его сцена, сцена логики, сцены окружения по условию и дочерние сцены
	/// </summary>
	public class MappedScene
	{
		public string scene;
		public string logic;
		public Dictionary<string, string> condition;
		public List<MappedScene> scenes;
		public string[] parameters;
		public bool mergeEnvironment;
	}
}
