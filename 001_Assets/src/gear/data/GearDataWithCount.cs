using Data.GameObjects;

namespace Game.Gear
{
	/// <summary>
	/// Предмет и сколько его нужно (материал рецепта)
	/// </summary>
	public class GearDataWithCount : GearData
	{
		public int count;
	}
}
