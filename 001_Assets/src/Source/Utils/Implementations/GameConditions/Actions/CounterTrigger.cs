/*
 * Trigger that ends once the player's counter named in CounterTriggerData equals counterValue,
 * checking at Execute and again on each "counter_changed" event.
 */
using GameGUI;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionAttribute("counter_trigger")]
	public class CounterTrigger : BaseTrigger
	{
		private IPlayerState _playerState;

		public CounterTrigger(ILog log,
		                      Core.IEventDispatcher eventDispatcher, 
		                      IPlayerState playerState) : base(log, eventDispatcher)
		{
			_playerState = playerState;
		}

		protected override string triggerName {
			get { return "counter_changed"; }
		}

		public override void Execute (object actionData)
		{
			// A match at Execute ends the action without calling base.Execute.
			var data = actionData as CounterTriggerData;
			if (checkCounter(data))
				actionEnd();
			else
				base.Execute (actionData);
		}

		protected override void eventExecuted(object obj)
		{
			var data = _actionData as CounterTriggerData;
			if (checkCounter(data))
				actionEnd();
		}

		private bool checkCounter(CounterTriggerData triggerData)
		{
			float value = 0;
			// Counters are stored as floats and truncated before comparing, so a stored 2.9
			// matches counterValue 2; a missing counter never matches.
			if (_playerState.state.counters.TryGetValue(triggerData.counterName, out value))
				return (triggerData.counterValue == (int)value);
			else
				return false;
		}
	}
}
