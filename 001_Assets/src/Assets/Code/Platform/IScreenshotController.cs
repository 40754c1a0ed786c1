namespace Platform
{
	/// <summary>
	/// Экран (контроллер вида) для снимков экрана игры
	/// </summary>
	public interface IScreenshotController
	{
		IScreenshotController me { get; }

		void showViewController();
	}
}
