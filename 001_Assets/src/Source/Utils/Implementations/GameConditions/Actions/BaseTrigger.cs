/*
 * Execute subscribes every name in triggersName, and shutdownActions unsubscribes the names it
 * reads again at that point. Those two reads must therefore give the same names, or the listeners
 * stay attached. eventExecuted ends the action, and subclasses override it to check the payload
 * first.
 */
namespace Game.Quest
{
	/// <summary>
	/// Триггер квеста: ждет события диспетчера (triggerName или triggersName) и тогда завершается
	/// </summary>
	public abstract class BaseTrigger : BaseAction
	{
		protected readonly Core.IEventDispatcher _eventDispatcher;

		protected BaseTrigger(ILog log, Core.IEventDispatcher eventDispatcher) : base(log)
		{
			_eventDispatcher = eventDispatcher;
		}

		protected virtual string triggerName
		{
			get { return null; }
		}

		protected virtual string[] triggersName
		{
			// A null triggerName gives an empty array, so the trigger subscribes to nothing.
			get { return triggerName == null ? new string[0] : new string[] { triggerName }; }
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			foreach (var eventName in triggersName)
			{
				_eventDispatcher.addEventListener(eventName, eventExecuted);
			}
		}

		protected virtual void eventExecuted(object obj)
		{
			actionEnd();
		}

		protected override void shutdownActions(bool isHardShutdown = false)
		{
			foreach (var eventName in triggersName)
			{
				_eventDispatcher.removeEventListener(eventName, eventExecuted);
			}
			base.shutdownActions(isHardShutdown);
		}
	}
}
