// Stand-in for the Unity engine (UnityEngine.Object): no rendering, only what the game's code calls.
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
	}
}

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : System.Collections.IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; protected set; }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
	}
}
