namespace Game.Stat
{
	/// <summary>
	/// Статистика настроек звука игрока
	/// </summary>
	public interface ISndStat
	{
		void send();
	}
}
