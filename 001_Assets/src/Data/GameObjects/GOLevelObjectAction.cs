/*
 * An episode action: the episode keys listed in next, which getNextEpisodeKeys reads, plus its
 * rewards.
 */
using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	public class GOLevelObjectAction
	{
		public List<string> next;

		public RecompenseHelper rewards;
	}
}
