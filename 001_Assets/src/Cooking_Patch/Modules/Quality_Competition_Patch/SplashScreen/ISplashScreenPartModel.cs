namespace GameGUI.Other
{
	/// <summary>
	/// Какую часть бандлов грузит экран загрузки
	/// </summary>
	public interface ISplashScreenPartModel
	{
		string getBundlesPart();
	}
}
