/*
 * Describes one daily reward: its duration, price, quest, slot, picture and glow positions.
 */
using Game.Auxiliary;
using Data;

namespace GameGUI.Windows.DailyReward
{
	public class DailyRewardTemplate
	{
		public int duration;
		public RecompenseHelper price;
		public string quest;
		public int slot;
		public string picture;
        public Position2D glow_pos;
        public Position2D glow_pos_info;
    }
}
