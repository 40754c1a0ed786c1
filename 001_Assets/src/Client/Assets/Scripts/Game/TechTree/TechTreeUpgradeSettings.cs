/*
 * Skip price per minute and refund fraction, read by TechTreeModel from the settings section of
 * tech_tree.json.
 */
namespace Game.TechTree
{
	public class TechTreeUpgradeSettings
	{
		public float time_skip_minute_price_prem;
		public float refund_coef;
	}
}
