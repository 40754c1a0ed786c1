/*
 * Drives the daily quests window from the quests model. The constructor wires the window's reset,
 * transport, claim and close events and the model's change event, fills the view once, then shows
 * it. Each model change refreshes the reset button's visibility, the reset cost, the quest list
 * and the progress bar. Claims go to the model and failures are logged. Transport asks the region
 * transporter according to the quest's story tag and closes the window only on success. Closing
 * unsubscribes from the model and marks new-quest notifications as seen.
 */
using Game.Auxiliary;
using Game.Mission;
using Game.Quest;
using GameGUI.Notification;
using System;

namespace GameGUI.Windows.Quests
{
	// Окно ежедневных квестов: берёт данные из IQuestsModel и обновляет окно при их изменении
	public class QuestsPresenter
	{
		private const string LogTag = "QuestsPresenter";

		private readonly ILog _log;
		private readonly IQuestsModel _model;
		private readonly IQuestLibrary _questLibrary;
		private readonly IRegionTransporter _regionTransporter;
		private readonly IQuestsView _view;

		public QuestsPresenter(ILog log, IGUIManager guiManager, IQuestsModel model, IQuestLibrary questLibrary,
			IRegionTransporter regionTransporter, IGUINotificationAggregator notificationAggregator)
		{
			_log = log;
			_model = model;
			_questLibrary = questLibrary;
			_regionTransporter = regionTransporter;

			_view = guiManager.loadWindow<QuestsWindow>();
			_view.onResetQuests += _model.dailyQuestsReset;
			_view.onTransportByQuest += transportByQuest;
			_view.onClaimRewards += claimRewards;
			_view.onClosed += _ => dispose();
			_view.onClosed += _ => notificationAggregator.seenNotifications(NotificationType.QuestNew);

			_model.onQuestsChanged += onQuestsChanged;

			// The view is filled before show, so the window opens with current data.
			onQuestsChanged();

			_view.show();
		}

		private void dispose()
		{
			_model.onQuestsChanged -= onQuestsChanged;
		}

		private void onQuestsChanged()
		{
			_view.questsResetButtonVisible = _model.isMayQuestReset;
			// Only the premium amount is set, taken from the library's reset cost.
			_view.resetQuestsCost = new RecompenseHelper { premium = _questLibrary.resetCost };
			_view.replace(_model.quests);

			var progressQuest = _model.progressQuest;
			if (progressQuest != null)
			{
				// The bar is updated only while the model has a progress quest. Otherwise it keeps
				// its last value.
				_view.progress(progressQuest, dailyProgress());
			}
		}

		// доля выполненных ежедневных квестов
		private float dailyProgress()
		{
			// Only quests tagged daily are counted, and both finished (waiting for a claim) and
			// complete count as done. Example: 5 daily quests with 2 finished and 1 complete give
			// 3/5 = 0.6. With no daily quests the result is 0 and there is no division.
			int total = 0;
			int done = 0;
			foreach (var quest in _model.quests)
			{
				if (!quest.template.hasTag(QuestTags.daily))
					continue;

				total++;
				if (quest.isFinished || quest.isComplete)
					done++;
			}
			return total == 0 ? 0f : (float)done / total;
		}

		private void claimRewards(string questId, Action<RecompenseHelper> onDone)
		{
			_model.onClaim(questId, onDone, error => _log.LogErrorFormat(LogTag, "claim of quest '{0}' failed: {1}", questId, error));
		}

		private void transportByQuest(string questId)
		{
			var quest = _model.wrapQuest(questId);
			// The main story tag wins, so a quest with both tags goes to the main encounter. Side
			// transport is tried only when the main tag is missing. A null quest or template
			// counts as not transported.
			bool transported = quest != null && quest.template != null &&
				(quest.template.hasTag(QuestTags.story_main) ? _regionTransporter.transportToMainEncounter()
				: quest.template.hasTag(QuestTags.story_side) && _regionTransporter.transportToExtraEncounter());

			// On failure the window stays open and only a log entry is written.
			if (!transported)
			{
				_log.LogErrorFormat(LogTag, "no transport for quest '{0}'", questId);
				return;
			}
			_view.close();
		}
	}
}
