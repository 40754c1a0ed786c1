// Stand-in for the Unity engine (UnityEngine.GameObject): no rendering, only what the game's code calls.
namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		public Transform transform { get; internal set; }
	}
}
