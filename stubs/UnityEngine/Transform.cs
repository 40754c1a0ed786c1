// Stand-in for the Unity engine (UnityEngine.Transform): no rendering, only what the game's code calls.
namespace UnityEngine
{
	public class Transform : Component
	{
	}

	public class RectTransform : Transform
	{
	}
}
