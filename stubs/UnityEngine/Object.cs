// Stand-in for the Unity engine (UnityEngine.Object): no rendering, only what the game's code calls.
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
	}
}
