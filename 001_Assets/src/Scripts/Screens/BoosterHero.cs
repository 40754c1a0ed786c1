namespace GameGUI.Screens
{
	/// <summary>
	/// Карты героя из сундука: сколько добавлено и сколько было до
	/// </summary>
	public class BoosterHero
	{
		public string id;
		public int added;
		public int previousCount;
	}
}
