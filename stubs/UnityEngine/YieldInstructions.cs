// Stand-in for the Unity engine (coroutines and what they can wait for): run by Engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Waits while keepWaiting is true (checked once a frame), as Unity does with any IEnumerator.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> _completed;

		public virtual bool isDone { get; protected set; }
		/// <summary>
		/// Progress jumps straight from 0 to 1 in this stub, whereas Unity reports values in
		/// between while the operation runs.
		/// </summary>
		public virtual float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else _completed += value; }
			remove { _completed -= value; }
		}

		internal void complete()
		{
			isDone = true;
			Action<AsyncOperation> handlers = _completed;
			_completed = null;
			handlers?.Invoke(this);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal string _methodName;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal object _wait;
		internal int _waitFrame;
		internal float _waitTime;

		internal Coroutine() { }
	}

	// Waits game time (scaled by Time.timeScale).
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	// Waits unscaled time.
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float _until = -1f;

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < _until) return true;
				_until = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
		public override bool keepWaiting { get { return !_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
		public override bool keepWaiting { get { return _predicate(); } }
	}
}
