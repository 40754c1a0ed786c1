/*
 * Calls tickTack on every registered object in registration order.
 */
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Передаёт свой tickTack всем зарегистрированным
	/// </summary>
	public class TickTackManager : ITickTackManager
	{
		private readonly List<ITicktackable> _ticktackables = new List<ITicktackable>();

		public void register(ITicktackable ticktackable)
		{
			// Duplicates are not checked, so an object added twice ticks twice per call.
			_ticktackables.Add(ticktackable);
		}

		public void unregister(ITicktackable ticktackable)
		{
			_ticktackables.Remove(ticktackable);
		}

		public void tickTack()
		{
			// A copy is iterated, so registrations made during a tick apply from the next call.
			foreach (ITicktackable ticktackable in _ticktackables.ToArray())
			{
				ticktackable.tickTack();
			}
		}
	}
}
