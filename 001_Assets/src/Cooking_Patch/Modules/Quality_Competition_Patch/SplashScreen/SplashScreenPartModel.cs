using Game;

namespace GameGUI.Other
{
	/// <summary>
	/// Экран загрузки грузит часть бандлов, до которой игрок уже дошёл (при перезапуске игры), иначе базовую
	/// </summary>
	public class SplashScreenPartModel : ISplashScreenPartModel
	{
		private const string BasePart = "base";

		private readonly LazyInjection<IGameController> _gameController = new LazyInjection<IGameController>();

		public string getBundlesPart()
		{
			string part = _gameController.instance.currentBundlesPart;
			return string.IsNullOrEmpty(part) ? BasePart : part;
		}
	}
}
