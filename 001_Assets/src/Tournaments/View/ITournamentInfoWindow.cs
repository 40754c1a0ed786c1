using System;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Окно идущего турнира: участники, награды, журнал боёв
	/// </summary>
	public interface ITournamentInfoWindow : IGUIDialog, IGUIView
	{
		/// <summary>Нажата атака на участника (id участника)</summary>
		event Action<string> onAttack;

		void update(TournamentWrapper wrapper);
	}
}
