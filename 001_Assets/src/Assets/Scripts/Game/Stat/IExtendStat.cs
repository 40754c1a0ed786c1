namespace Game.Stat
{
	/// <summary>
	/// Расширенные поля статистики (устройство), которые добавляются, когда платформа готова
	/// </summary>
	public interface IExtendStat
	{
		void setReady();
	}
}
