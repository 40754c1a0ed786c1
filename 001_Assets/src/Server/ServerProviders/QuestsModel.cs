/*
 * Server-backed quest model that keeps wrapper lists for the UI and sends claim and reset
 * messages. The lists are built lazily. The "quests" user state handler clears _wrappersSynced and
 * raises onQuestsChanged, and the next read of progressQuest, quests or achievements rebuilds all
 * three from player state and the library. Readers get the same list instances until the next
 * change.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Data.Server.Quest;
using Game.Quest;
using Server;

namespace Game.Quest
{
	public class QuestsModel : ServerModel, IQuestsModel
	{
		public event Action onQuestsChanged;

		private readonly IQuestLibrary _questLibrary;
		private readonly IPlayerState _playerState;
		private QuestWrapper _progressQuest;
		private List<QuestWrapper> _visibleQuests;
		private List<QuestWrapper> _visibleAchievements;
		private bool _wrappersSynced;

		public QuestsModel(ILog log, IQuestLibrary questLibrary, IPlayerState playerState, IServer server) : base(log, server)
		{
			_questLibrary = questLibrary;
			_playerState = playerState;
		}

		/// <summary>
		/// True while the player's quest modifiers hold a daily_quest_reset key.
		/// </summary>
		public bool isMayQuestReset
		{
			get { return _playerState.state.quests.modifiers.ContainsKey(QuestsModifiers.daily_quest_reset.ToString()); }
		}

		public QuestWrapper progressQuest
		{
			get
			{
				validateWrappers();
				return _progressQuest;
			}
		}

		public List<QuestWrapper> quests
		{
			get
			{
				validateWrappers();
				return _visibleQuests;
			}
		}

		public List<QuestWrapper> achievements
		{
			get
			{
				validateWrappers();
				return _visibleAchievements;
			}
		}

		public Action<string, Action<Auxiliary.RecompenseHelper>, Action<string>> onClaim
		{
			get
			{
				return innerOnClaim;
			}
		}

		/// <summary>
		/// On error only onError runs, with the error type; otherwise onDone gets the reward read
		/// from the quest_claim_rewards event. Either callback may be null.
		/// </summary>
		private void innerOnClaim(string questId, Action<Auxiliary.RecompenseHelper> onDone, Action<string> onError)
		{
			_server.sendMessage(new SMQuestClaimRewards(questId), (answer) =>
				{
						if(answer.error)
						{
							if(onError != null)
							{
								onError(answer.errorType);
							}
							return;
						}
						if(onDone != null)
						{
							onDone(ServerMessageUtility.rewardFromUser(ServerMessageUtility.getUserFromEvents(answer.eventList, "quest_claim_rewards")));
						}
					}, false, true);
		}

		public void dailyQuestsReset()
		{
			_server.sendMessage(new SMDailyQuestsReset());
		}

		/// <summary>
		/// The player quest is null unless the id is current, and the template is null, with a
		/// logged error, when the library lacks it.
		/// </summary>
		public QuestWrapper wrapQuest(string questId)
		{
			if(string.IsNullOrEmpty(questId))
			{
				return null;
			}

			GOPlayerQuest quest;
			_playerState.state.quests.current.TryGetValue(questId, out quest);
			return new QuestWrapper(quest, _questLibrary.getQuest(questId));
		}

		[UserStateHandler("quests")]
		private void questsModifiedChangeHandler(Dictionary<string, object> message)
		{
			_wrappersSynced = false;

			if(onQuestsChanged != null)
			{
				onQuestsChanged();
			}
		}
		
		private void validateWrappers()
		{
			if(_wrappersSynced)
			{
				return;
			}

			collectVisibleQuests();
		}
		
		/// <summary>
		/// Current quests keep their player data, while completed ones are wrapped with null, so
		/// they read as complete. Library achievements not already present are added with null
		/// data, whether or not they carry interface_show.
		/// </summary>
		private void collectVisibleQuests()
		{
			_visibleQuests = new List<QuestWrapper>();
			_visibleAchievements = new List<QuestWrapper>();

			collectVisibleQuests(_playerState.state.quests.current, (quest) =>
			{
				return quest;
			});
			collectVisibleQuests(_playerState.state.quests.completed, (quest) =>
			{
				return null;
			});

			var achievements = _questLibrary.getQuests(QuestWrapperExtension.isAchievement);
			for(int i = 0; i < achievements.Count; ++i)
			{
				var achievementTemplate = achievements[i];
				var achievementWrapper = _visibleAchievements.Find((wrapper) =>
				{
					return wrapper.template.id == achievementTemplate.id;
				});
				if(achievementWrapper == null)
				{
					_visibleAchievements.Add(new QuestWrapper(null, achievementTemplate));
				}
			}
		
			// The first wrapper tagged daily_quests_progress is taken out of quests; with none,
			// _progressQuest is null and Remove does nothing.
			_progressQuest = _visibleQuests.Find((wrapper) =>
			{
				return wrapper.template.hasTag(QuestTags.daily_quests_progress);
			});

			_visibleQuests.Remove(_progressQuest);

			_visibleQuests.Sort(compareCompletedFinishedId);
			_visibleAchievements.Sort(compareCompletedFinishedId);

			_wrappersSynced = true;
		}
		
		private void collectVisibleQuests<T>(Dictionary<string, T> dictionary, Func<T, GOPlayerQuest> getQuest)
		{
			foreach(var pair in dictionary)
			{
				var template = _questLibrary.getQuest(pair.Key);
				// A quest missing from the library has a null template, which isVisible rejects,
				// so it is skipped.
				if(!template.isVisible())
				{
					continue;
				}
				var wrapper = new QuestWrapper(getQuest(pair.Value), template);
				// Anything but a plain quest, including episodes, goes to achievements.
				if(wrapper.type == QuestType.SimpleQuest)
				{
					_visibleQuests.Add(wrapper);
				}
				else
				{
					_visibleAchievements.Add(wrapper);
				}
			}
		}
		
		/// <summary>
		/// Orders not-complete before complete, then finished before unfinished, then by series
		/// with null as empty, then by sorted_id. Example: of two open quests, the finished one
		/// comes first.
		/// </summary>
		private static int compareCompletedFinishedId(QuestWrapper q1, QuestWrapper q2)
		{
			var completeComparation = q1.isComplete.CompareTo(q2.isComplete);
			if(completeComparation != 0)
			{
				return completeComparation;
			}
			var finishedComparation = q2.isFinished.CompareTo(q1.isFinished);
			if(finishedComparation != 0)
			{
				return finishedComparation;
			}
			var seriesComparation = (q1.template.series ?? string.Empty).CompareTo(q2.template.series ?? string.Empty);
			if(seriesComparation != 0)
			{
				return seriesComparation;
			}
			return q1.template.sorted_id.CompareTo(q2.template.sorted_id);
		}
	}
}
