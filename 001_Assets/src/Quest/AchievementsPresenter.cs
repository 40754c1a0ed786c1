/*
 * Connects the achievements window to the quests model. The constructor loads the window,
 * subscribes to its claim and close events and to model changes, fills the list once and only then
 * shows it. Every later model change replaces the list with the model's achievements. A claim is
 * passed to the model, which either calls onDone or calls an error handler that logs the failure.
 */
using Game.Auxiliary;
using Game.Quest;
using System;

namespace GameGUI.Windows.Quests
{
	// Окно достижений: список из IQuestsModel.achievements, получение награды
	public class AchievementsPresenter
	{
		private const string LogTag = "AchievementsPresenter";

		private readonly ILog _log;
		private readonly IQuestsModel _model;
		private readonly IAchievementsView _view;

		public AchievementsPresenter(ILog log, IGUIManager guiManager, IQuestsModel model)
		{
			_log = log;
			_model = model;

			_view = guiManager.loadWindow<AchievementsWindow>();
			_view.onClaimRewards += claimRewards;
			// Closing the window unsubscribes from the model, so later changes no longer reach the
			// closed view.
			_view.onClosed += _ => dispose();

			_model.onQuestsChanged += onQuestsChanged;

			onQuestsChanged();

			_view.show();
		}

		private void dispose()
		{
			_model.onQuestsChanged -= onQuestsChanged;
		}

		private void onQuestsChanged()
		{
			_view.replace(_model.achievements);
		}

		private void claimRewards(string questId, Action<RecompenseHelper> onDone)
		{
			_model.onClaim(questId, onDone, error => _log.LogErrorFormat(LogTag, "claim of achievement '{0}' failed: {1}", questId, error));
		}
	}
}
