/*
 * Loads the win window, passes it the event rewards from player state and shows it at once from
 * the constructor. Claiming asks the model and plays the reward animation from the claim button.
 * Closing the window detaches both handlers and raises onClose.
 */
using System;

using Game;

namespace GameGUI.Windows.TreasureHunt
{
	/// <summary>
	/// Победа в Охоте за сокровищами: показывает награду события (state.thunt.rewards) и забирает её с сервера.
	/// onClose - окно закрыто.
	/// </summary>
	public class TreasureHuntWinPresenter
	{
		private const string LogTag = "TreasureHuntWinPresenter";

		private readonly ITreasureHuntModel _model;
		private readonly IPlayerState _playerState;
		private readonly ITreasureHuntWinWindow _window;

		public event Action onClose;

		public TreasureHuntWinPresenter(IGUIManager guiManager, IPlayerState playerState, ITreasureHuntModel model)
		{
			_model = model;
			_playerState = playerState;

			_window = guiManager.loadWindow<TreasureHuntWinWindow>();
			_window.onClaim += claim;
			_window.onClosed += shutdown;

			var thunt = _playerState.state.thunt;
			// If any link in this chain is missing, init is skipped and the window opens without a
			// reward.
			if (thunt != null && thunt.rewards != null && thunt.rewards.rewards != null)
				_window.init(thunt.rewards.rewards);

			_window.show();
		}

		private void claim()
		{
			_model.claim(recompense => RewardBlender.load().showUI(_window.claimButtonPosition, recompense));
		}

		private void shutdown(IGUIView _)
		{
			_window.onClaim -= claim;
			_window.onClosed -= shutdown;
			onClose?.Invoke();
		}
	}
}
