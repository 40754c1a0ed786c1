/*
 * Routes named events to handlers, grouped per name in a DisposableAction. executeEvent hands
 * delivery to the home thread helper, while executeEventImmediately calls the handlers on the
 * calling thread at once. The handler group for a name is created on the first addEventListener. A
 * listener can be removed through the returned IDisposable or by passing the same handler to
 * removeEventListener.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Core
{
	/// <summary>
	/// События по имени: executeEvent доставляет событие слушателям в главном потоке на следующем кадре,
	/// executeEventImmediately - сразу
	/// </summary>
	public class EventDispatcher : IEventDispatcher
	{
		private readonly IHomeThreadHelper _homeThread;
		private readonly Dictionary<string, DisposableAction<object>> _events = new Dictionary<string, DisposableAction<object>>();

		public EventDispatcher(IHomeThreadHelper homeThread)
		{
			_homeThread = homeThread;
			logTag = "EventDispatcher";
		}

		public string logTag { get; set; }

		public void executeEvent(string eventName, object parameter)
		{
			// The name and parameter are captured now, and the handlers are looked up only when
			// the deferred call runs.
			_homeThread.execute(_ => executeEventImmediately(eventName, parameter));
		}

		public void executeEventImmediately(string eventName, object parameter)
		{
			DisposableAction<object> handlers;
			// An event whose name never had a listener added is ignored.
			if (_events.TryGetValue(eventName, out handlers))
			{
				handlers.Invoke(parameter);
			}
		}

		public IDisposable addEventListener(string eventName, Action<object> handler)
		{
			DisposableAction<object> handlers;
			if (!_events.TryGetValue(eventName, out handlers))
			{
				_events[eventName] = handlers = new DisposableAction<object>();
			}
			return handlers.subscribe(handler);
		}

		public void removeEventListener(string eventName, Action<object> handler)
		{
			DisposableAction<object> handlers;
			if (_events.TryGetValue(eventName, out handlers))
			{
				handlers.unsubscribe(handler);
			}
		}
	}
}
