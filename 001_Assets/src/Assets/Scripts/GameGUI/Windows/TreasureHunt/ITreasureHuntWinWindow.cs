using System;

using Game.Auxiliary;

using UnityEngine;

namespace GameGUI.Windows.TreasureHunt
{
	/// <summary>
	/// Окно победы в Охоте за сокровищами: награда и кнопка её получения
	/// </summary>
	public interface ITreasureHuntWinWindow : IGUIDialog, IGUIView
	{
		event Action onClaim;

		Vector3 claimButtonPosition { get; }

		void init(RecompenseHelper recompenceHelper);
	}
}
