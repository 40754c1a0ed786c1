namespace Game.Gear
{
	/// <summary>
	/// Бонус предмета к параметру героя: прибавка (value) или доля параметра (percent)
	/// </summary>
	public class ItemAttribute
	{
		public enum Param
		{
			d,
			hp,
			crit
		}

		public enum AttributeType
		{
			value,
			percent
		}

		public Param param;
		public AttributeType type;
		public float value;
	}
}
