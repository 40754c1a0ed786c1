namespace GameGUI
{
	/// <summary>
	/// Как показывать элемент награды в окне предложения: крупная пачка премиума, масштаб картинки из настроек
	/// </summary>
	public class RewardCustomParams
	{
		public bool bigPremPack;
		public bool useImageScale;
	}
}
