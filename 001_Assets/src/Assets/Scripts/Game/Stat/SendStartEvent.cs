/*
 * Sends a session_start statistics event with no fields of its own, adding the global group's
 * fields through IStat.
 */
using System.Collections.Generic;

namespace Game.Stat
{
	public class SendStartEvent : ISendStartEvent
	{
		private readonly IStat _stat;

		public SendStartEvent(IStat stat)
		{
			_stat = stat;
		}

		public void send()
		{
			_stat.sendEvent(new StatEvent(StatEventType.session_start, new List<EventField>()), StatFieldsName.FieldGroups.global);
		}
	}
}
