/*
 * Connects the daily reward model to its list window. The constructor loads the window, routes
 * start and claim clicks to the model, subscribes to model changes, and refreshes once before
 * showing. Closing the window unsubscribes.
 */
using Common;
using Helpers;

namespace GameGUI.Windows.DailyReward
{
	public class DailyRewardPresenter
	{
		private readonly IGUIManager _guiManager;
		private readonly IDailyRewardListWindow _view;
		private readonly IDailyRewardModel _model;

		public DailyRewardPresenter(IGUIManager guiManager, IDailyRewardModel model)
		{
			_guiManager = guiManager;
			_view = _guiManager.loadWindow<DailyRewardListWindow>();
			_model = model;

			_view.onClosed += shutdown;
			_view.onClaimDailyReward += _model.claimDailyReward;
			_view.onStartDailyReward += _model.startDailyReward;
			_model.onDailyRewardsChanged += onDailyRewardsChanged;

			onDailyRewardsChanged();

			_view.show();
		}

		private void shutdown(IGUIView a)
		{
			// Only the model subscription is removed, so model changes no longer reach the closed
			// window.
			_model.onDailyRewardsChanged -= onDailyRewardsChanged;
		}

		private void onDailyRewardsChanged()
		{
			var currents = _model.currents;

			_view.update(currents);

			// The countdown to the next reset appears only while at least one reward is active.
			if (Utils.has(currents, item => item.data.active))
			{
				var remaining = _model.secondsUntilNextRewards;
				_view.showRemainingTimer(remaining);
			}
			else
			{
				_view.hideRemainingTimer();
			}
		}
	}

}
