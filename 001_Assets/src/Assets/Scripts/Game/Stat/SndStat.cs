/*
 * Reports the player's sound settings to statistics as one "client_sound" event, sent through the
 * given IStat in the global field group.
 */
using System.Collections.Generic;

namespace Game.Stat
{
	public class SndStat : ISndStat
	{
		private const string EventName = "client_sound";

		private readonly IStat _stat;

		public SndStat(IStat stat)
		{
			_stat = stat;
		}

		public void send()
		{
			// sfx goes as 1 or 0; a null music event goes as an empty string.
			_stat.sendEvent(new StatEvent(EventName, new List<EventField>
			{
				new EventField("sfx", EventFieldType.ui8, AudioHelper.sfxEnabled ? 1 : 0),
				new EventField("music", EventFieldType.s, AudioHelper.currentMusicEvent ?? string.Empty)
			}), StatFieldsName.FieldGroups.global);
		}
	}
}
