namespace GameGraphics
{
	/// <summary>
	/// Настройки графики, которые меняются во время игры (копия текущих)
	/// </summary>
	public interface IRuntimeGraphicsSettings
	{
		GraphicsSettings.Data graphicsSettings { get; }

		/// <summary>
		/// original is what the runtime copy starts from; graphicsSettings then gives that copy.
		/// </summary>
		void initSettings(GraphicsSettings.Data original);
	}
}
