/*
 * Keeps the player's daily rewards in sync with server state and sends start and claim requests.
 * At construction, DailyRewardModel gathers the quest ids of all templates and builds currents
 * from the player's daily_rewards state. It joins each entry with its template and wrapped quest
 * and sorts by id. It then tracks "daily_rewards" and "quests.current". Any daily reward change,
 * or a quest change touching one of those quest ids, rebuilds currents and raises
 * onDailyRewardsChanged. A reward is claimable once its quest is finished.
 */
using System;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Data.Server.Quest;
using Core;
using Game;
using Game.Auxiliary;
using Game.Quest;
using Common;
using System.Collections.Generic;
using Server;
using Server.Auxiliary;

namespace GameGUI.Windows.DailyReward
{
	public struct DailyRewardWrapper
	{
		public Data.GameObjects.DailyReward data;
		public DailyRewardTemplate template;
		public QuestWrapper quest;
		public string id;

		public bool hasReward
		{
			get { return quest.isFinished; }
		}
	}

	public class DailyRewardModelReg : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IDailyRewardModel, DailyRewardModel>();
		}
	}

	public class DailyRewardModel : ServerModel, IDailyRewardModel
	{
		private const string LogTag = "DailyRewardModel";

		private readonly ISimpleLibrary<DailyRewardTemplate> _dailyRewardsLibrary;

		private readonly IPlayerState _playerState;
		private readonly IQuestsModel _questModel;
		private readonly IServerTime _serverTime;
		private readonly ILog _log;

		public event Action onDailyRewardsChanged;

		private List<string> _dailyRewardsQuests;

		public List<DailyRewardWrapper> currents { get; private set; }

		public DailyRewardModel(ISimpleLibrary<DailyRewardTemplate> dailyRewardsLibrary
			, IQuestsModel questModel, IPlayerState playerState, IServerTime serverTime, ILog log, IServer server)
			: base(log, server, false)
		{
			_dailyRewardsLibrary = dailyRewardsLibrary;
			_playerState = playerState;
			_serverTime = serverTime;
			_questModel = questModel;
			_log = log;

			// Must come before any quest change can arrive, because onCurrentQuestsUpdated filters
			// by this list.
			updateRewardsQuests();
			updateCurrentRewardsStatus();
			stateChangeTrack("daily_rewards", onDailyRewardsUpdated);
			stateChangeTrack("quests.current", onCurrentQuestsUpdated);
		}

		public override void Dispose()
		{
			// Cancels both tracked paths with the same handlers that were registered.
			stateChangeTrackCancel("daily_rewards", onDailyRewardsUpdated);
			stateChangeTrackCancel("quests.current", onCurrentQuestsUpdated);
			base.Dispose();
		}

		public void startDailyReward(string id)
		{
			_server.sendMessage(new SMDailyRewardBuy(id));
		}

		public void claimDailyReward(string id)
		{
			// Claiming goes through the reward's quest: the template's quest id is sent in the
			// claim message.
			var questId = _dailyRewardsLibrary.itemById(id).quest;
			_server.sendMessage(new SMQuestClaimRewards(questId));
		}

		public int secondsUntilNextRewards
		{
			get
			{
				// Seconds from now until the next midnight of the server date. For example, at
				// 22:30:00 this gives 5400.
				var now = _serverTime.nowClientOnServer;
				var todayAtServerTime = now.Date;
				var tomorrow = todayAtServerTime.AddDays(1.0);
				return (int)(tomorrow - now).TotalSeconds;
			}
		}

		private void onDailyRewardsUpdated(string command, Dictionary<string, object> message)
		{
			updateCurrentRewardsStatus();
			if (onDailyRewardsChanged != null)
				onDailyRewardsChanged();
		}

		private void onCurrentQuestsUpdated(string command, Dictionary<string, object> message)
		{
			var fieldNames = new List<string>(message.Keys).ConvertAll(ObjectUtils.getFieldName);
			// Ignores quest updates whose changed fields include no daily reward quest id, so
			// unrelated quests cause no refresh.
			if (!Utils.has(fieldNames, _dailyRewardsQuests.Contains))
				return;

			updateCurrentRewardsStatus();
			if (onDailyRewardsChanged != null)
				onDailyRewardsChanged();
		}

		private void updateCurrentRewardsStatus()
		{
			var result = new List<DailyRewardWrapper>();
			foreach (var item in _playerState.state.daily_rewards)
			{
				var wrapper = new DailyRewardWrapper
				{
					id = item.Key,
					data = item.Value,
					template = _dailyRewardsLibrary.itemById(item.Key),
				};
				// Set after the initializer because it needs the template's quest id.
				wrapper.quest = _questModel.wrapQuest(wrapper.template.quest);
				result.Add(wrapper);
			}

			// Sorted with string CompareTo on the id, so the order of cards does not depend on
			// dictionary order.
			result.Sort((item1, item2) => item1.id.CompareTo(item2.id));

			currents = result;
			_log.LogFormat(LogTag, "daily_rewards has been updated");
		}

		private void updateRewardsQuests()
		{
			_dailyRewardsQuests = new List<string>();
			var keys = _dailyRewardsLibrary.keys;
			for (var i = 0; i < keys.Count; i++)
			{
				var rewardObject = _dailyRewardsLibrary.itemById(keys[i]);
				_dailyRewardsQuests.Add(rewardObject.quest);
			}
		}
	}
}
