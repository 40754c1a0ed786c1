/*
 * Runs on a Unity object as the main-thread executor: other threads queue actions, and Update
 * drains them each frame. executeCoroutine wraps a coroutine in run, which steps through nested
 * enumerators and waits on ICoroutineInstruction values. Static methods carrying the marker
 * attributes are found by reflection over the assembly and called on first start, quit, pause and
 * resume. clean cancels every tracked coroutine and drops queued actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// MonoBehaviour, живущий между сценами: выполняет сопрограммы (в том числе ждёт ICoroutineInstruction),
/// действия из других потоков, при первом старте вызывает методы [InitOnFirstStartHomeThread],
/// а выход, паузу и возврат в приложение передаёт методам [OnQuit], [onApplicationSuspend], [OnApplicationResume],
/// кнопку «назад» устройства - событием back_button_pressed
/// </summary>
public class HomeThread : MonoBehaviour, IHomeThreadHelper
{
	private class CoroutineState : ICoroutineState
	{
		public bool ready { get; set; }
		public bool canceled { get; private set; }

		public void cancel()
		{
			canceled = true;
		}
	}

	/// <summary>
	/// Static so the first-start methods run once across instances; OnDestroy clears it, so a later
	/// instance's Start runs them again.
	/// </summary>
	private static bool _started;

	private readonly Queue<Action<object>> _actions = new Queue<Action<object>>();
	private readonly List<CoroutineState> _coroutines = new List<CoroutineState>();

	private void Start()
	{
		if (!_started)
		{
			_started = true;
			invokeMarked(typeof(InitOnFirstStartHomeThreadAttribute));
		}
	}

	private void Update()
	{
		// кнопка «назад» устройства: её ждёт GUIManager
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			TheGame.ioc.getClass<Core.IEventDispatcher>().executeEvent("back_button_pressed");
		}

		while (true)
		{
			Action<object> action;
			lock (_actions)
			{
				if (_actions.Count == 0)
				{
					break;
				}
				action = _actions.Dequeue();
			}
			// Invoked outside the lock, so an action may queue another one, which this same loop
			// then runs in the same frame.
			action(null);
		}
	}

	private void OnApplicationQuit()
	{
		invokeMarked(typeof(OnQuitAttribute));
	}

	private void OnApplicationPause(bool paused)
	{
		invokeMarked(paused ? typeof(onApplicationSuspendAttribute) : typeof(OnApplicationResumeAttribute));
	}

	private void OnDestroy()
	{
		_started = false;
	}

	public ICoroutineState executeCoroutine(IEnumerator coroutine, Action onDone = null)
	{
		CoroutineState state = new CoroutineState();
		_coroutines.Add(state);
		StartCoroutine(run(coroutine, state, onDone));
		return state;
	}

	public void execute(Action<object> action)
	{
		lock (_actions)
		{
			_actions.Enqueue(action);
		}
	}

	public void clean()
	{
		_coroutines.ForEach(state => state.cancel());
		_coroutines.Clear();
		lock (_actions)
		{
			_actions.Clear();
		}
	}

	private IEnumerator run(IEnumerator coroutine, CoroutineState state, Action onDone)
	{
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		stack.Push(coroutine);
		while (stack.Count > 0 && !state.canceled)
		{
			IEnumerator top = stack.Peek();
			if (!top.MoveNext())
			{
				stack.Pop();
				continue;
			}

			// A yielded enumerator runs as a child: it is pushed, stepped until it ends, then
			// popped so the parent resumes after its yield.
			if (top.Current is IEnumerator)
			{
				stack.Push(top.Current as IEnumerator);
				continue;
			}

			ICoroutineInstruction instruction = top.Current as ICoroutineInstruction;
			do
			{
				// Other values pass to Unity as they are. An instruction yields null each frame
				// until it is ready, and it yields at least once even if it is already ready.
				yield return instruction == null ? top.Current : null;
			}
			while (instruction != null && !instruction.ready && !state.canceled);
		}

		_coroutines.Remove(state);
		// A canceled coroutine ends quietly: ready stays false and onDone is not called.
		if (!state.canceled)
		{
			state.ready = true;
			if (onDone != null)
			{
				onDone();
			}
		}
	}

	private static void invokeMarked(Type attribute)
	{
		foreach (MethodInfo method in typeof(HomeThread).Assembly.GetTypes()
			.SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(method => method.IsDefined(attribute, false)))
		{
			try
			{
				method.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}
}
