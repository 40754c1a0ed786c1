namespace Platform
{
	/// <summary>
	/// Откуда берётся язык игры: язык устройства или язык по умолчанию (язык устройства не поддерживается)
	/// </summary>
	public enum LocalizationSource
	{
		Device,
		Default
	}
}
