namespace Game.Stat
{
	/// <summary>
	/// Событие статистики о начале сессии игры
	/// </summary>
	public interface ISendStartEvent
	{
		void send();
	}
}
