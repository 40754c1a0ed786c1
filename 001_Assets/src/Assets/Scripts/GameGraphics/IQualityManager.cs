namespace GameGraphics
{
	/// <summary>
	/// Уровень качества графики и его настройки
	/// </summary>
	public interface IQualityManager
	{
		Quality quality { get; }
		GraphicsSettings settings { get; }

		void initManager();
		/// <summary>
		/// Quality suggested for an Android device, kept apart from the current quality property.
		/// </summary>
		Quality getAndroidRecommendedQuality();
	}
}
