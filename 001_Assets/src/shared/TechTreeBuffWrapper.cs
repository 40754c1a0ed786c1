/*
 * Bundles one buff's name, ship template, player progress and buff definition, as assembled by
 * TechTreeModel.getBuff.
 */
using Data.GameObjects;

namespace Game.TechTree
{
	public class TechTreeBuffWrapper
	{
		public enum BuffLevelUpMethod
		{
			unlock = 0,
			upgrade = 1,
		}

		public string buffId { get; private set; } // name
		public TechTreeBuff template;
		public GOTechTreeBuff playerBuffData;
		public Buff buffData;

		public BuffLevelUpMethod levelUpMethod
		{
			get
			{
				// With no player record, or a locked one, the buff is unlocked rather than
				// upgraded.
				return playerBuffData == null || playerBuffData.status == TechTreeBuffStatus.locked ? BuffLevelUpMethod.unlock : BuffLevelUpMethod.upgrade;
			}
		}

		public TechTreeBuffWrapper(string buffId)
		{
			this.buffId = buffId;
		}
	}
}
