/*
 * A player's missions: active ones keyed by string, and finished ones mapping a string key to an
 * int. Both maps start empty rather than null.
 */
using System.Collections.Generic;

namespace Data.GameObjects
{
	public class GOPlayerMissions
	{
		public Dictionary<string, GOMission> active = new Dictionary<string, GOMission>();

		public Dictionary<string, int> finished = new Dictionary<string, int>();
	}
}
