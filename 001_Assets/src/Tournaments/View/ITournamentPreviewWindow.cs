using System;
using UnityEngine;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Окно доступного (ещё не начатого игроком) или законченного турнира: вход и получение награды
	/// </summary>
	public interface ITournamentPreviewWindow : IGUIDialog, IGUIView
	{
		/// <summary>Вход в турнир (id турнира)</summary>
		event Action<string> onEnter;
		/// <summary>Забрать награду законченного турнира (id турнира)</summary>
		event Action<string> onClaim;

		Vector3 claimButtonPosition { get; }

		void update(TournamentWrapper wrapper);
		void updateCollectionWeight(int collectionWeight);
	}
}
