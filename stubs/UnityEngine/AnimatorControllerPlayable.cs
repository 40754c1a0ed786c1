// Stand-in for the Unity engine (UnityEngine.Animations.AnimatorControllerPlayable): only named by StateMachineBehaviour's overloads.
namespace UnityEngine.Animations
{
	public struct AnimatorControllerPlayable
	{
		public static AnimatorControllerPlayable Null { get { return new AnimatorControllerPlayable(); } }
		public bool IsValid() { return false; }
	}
}
