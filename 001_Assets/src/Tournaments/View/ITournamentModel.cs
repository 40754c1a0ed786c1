using System;
using Game;
using Game.Auxiliary;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Турниры: вход, получение награды и запомненные места игрока (для стрелки изменения места)
	/// </summary>
	public interface ITournamentModel : IServerModel, IDisposable
	{
		/// <summary>Изменилось состояние турниров игрока (state.tournaments)</summary>
		event Action onTournamentChange;

		void enter(string id);
		void claim(string id, Action<RecompenseHelper> onDone);

		/// <summary>Место игрока, запомненное при прошлом показе турнира</summary>
		int? place(string id);
		void place(string id, int place);

		/// <summary>Сохранить места только идущих турниров</summary>
		void save(string[] active);
	}
}
