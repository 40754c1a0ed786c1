/*
 * Ends at once when the player's level already reaches data.level. Otherwise it listens for
 * "level_up" and ends on a payload at or above that level.
 */
using System;

namespace Game.Quest
{
	/// <summary>
	/// Ждет, пока игрок получит уровень level (событие "level_up" с новым уровнем); если уже есть - сразу
	/// </summary>
	[ActionAttribute("level_received_trigger")]
	public class LevelReceivedTrigger : BaseTrigger
	{
		private IPlayerState _playerState;

		public LevelReceivedTrigger(ILog log,
		                            Core.IEventDispatcher eventDispatcher,
		                            IPlayerState playerState) : base(log, eventDispatcher)
		{
			_playerState = playerState;
		}

		protected override string triggerName
		{
			get { return "level_up"; }
		}

		public override void Execute(object actionData)
		{
			var data = actionData as LevelReceivedTriggerData;
			if (_playerState.state.level >= data.level)
			{
				// base.Execute is skipped here, so the data is stored by hand for reportEnd and no
				// listener is attached.
				_actionData = actionData;
				actionEnd();
			}
			else
				base.Execute(actionData);
		}

		protected override void eventExecuted(object obj)
		{
			var data = _actionData as LevelReceivedTriggerData;
			// Convert.ToInt32 accepts boxed numbers or numeric strings, e.g. a payload of 5L
			// against level 5 ends the trigger.
			if (obj != null && Convert.ToInt32(obj) >= data.level)
				base.eventExecuted(obj);
		}
	}
}
