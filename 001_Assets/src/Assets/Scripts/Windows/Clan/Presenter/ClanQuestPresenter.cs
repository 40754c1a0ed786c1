/*
 * Runs the clan quest window. init finds the quest event, opens the window, and listens for claim,
 * close and event updates. Each update lines up one progress part per range step, asks for clan
 * member info, and then fills the view on the home thread. That fill sets rewards, per-range bars,
 * totals, the timer and the ranked member list. Claiming blocks input, and the next fill unblocks
 * it. Closing stops the update listener.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects.Clan;
using Game;
using Game.Clan.Event;
using GameGUI.Windows.Clan;

namespace GameGUI.Windows
{
	public class ClanQuestPresenter
	{
		private const string ClanEventNotFound = "dialog/message/description/event_not_found";
		private readonly IGUIManager       _guiManager;
		private readonly IClanModel        _clanModel; 
		private readonly IClanEventsModel  _clanEventsModel;
		private string                     _event_id;
		private ClanQuestWindow            _view;
		private ClanEventWrapper           _clanEvent;
		private List<ClanQuestProgressPart> _parts;

		private LazyInjection<IPlayerState>        _playerState  = new LazyInjection<IPlayerState>();
		private LazyInjection<ILeagueModel>        _leagueModel  = new LazyInjection<ILeagueModel>();
		private LazyInjection<IHomeThreadHelper>   _homeThread = new LazyInjection<IHomeThreadHelper>();
		
		private List<EventMemberInfo>              _memberList   = new List<EventMemberInfo>();
		
		/// <summary>
		/// Only the GUI manager and the two clan models are kept; the other services come through
		/// LazyInjection or TheGame.ioc.
		/// </summary>
		public ClanQuestPresenter(IEventDispatcher eventDispatcher, ILocalization localization, IGUIManager guiManager, IClanModel clanModel, IClanEventsModel clanEventsModel, Server.IServerTime serverTime, IHomeThreadHelper homeThreadHelper)
		{
			_guiManager       = guiManager;
			_clanModel        = clanModel;
			_clanEventsModel  = clanEventsModel;
		}

		/// <summary>
		/// With no quest event only a message box is shown, and nothing is subscribed. The first
		/// update runs before the update subscription and before show.
		/// </summary>
		public void init()
		{
			var e = ClanEventWrapper.getClanEventByType(ClanEventType.quest);
			if (e != null)
			{
				_view = _guiManager.loadWindow<ClanQuestWindow>();
				_view.onClaim += onClaim;
				_view.onClosed += onClosing;
				update();

				_clanEventsModel.onClanEventsUpdate += update;
				_view.show();
			}
			else
			{
				MessageBoxWindow.showMessage(ClanEventNotFound);
			}
		}

		/// <summary>
		/// Input is blocked with the ClanEvent sender, and updateCoroutine unblocks it with the
		/// same sender after the next refresh.
		/// </summary>
		private void onClaim()
		{
			TheGame.ioc.getClass<IGameEffects>().blockInput(false, true, sender: BlockSender.ClanEvent);
			_clanEventsModel.claimEventReward("quest");
		}

		private void onClosing(IGUIView a)
		{
			_clanEventsModel.onClanEventsUpdate -= update;
		}

		/// <summary>
		/// The quest image is set only when the event ident changes; _event_id starts null, so the
		/// first call always sets it.
		/// </summary>
		private void update()
		{
			var e = ClanEventWrapper.getClanEventByType(ClanEventType.quest);
			if (e == null)
				return;
			if (e.ident != _event_id)
				_view.setQuestImage(e.ident);
			_event_id = e.ident;
			update(e);
		}

		private void update(ClanEventWrapper clanEvent)
		{
			_clanEvent = clanEvent;

			// Built only on the first update: N range entries give N − 1 duplicated parts, one for
			// each pair of neighbours.
			if (_parts == null)
			{
				_parts = new List<ClanQuestProgressPart>();
				for (var i = 0; i < clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague).Count - 1; i++)
				{
					_parts.Add(_view.dupeProgressPart());
				}
			}

            var members = _playerState.instance.state.clan.members;
            // Removing the handler before adding it leaves exactly one subscription, however often
            // update runs; loadMembers also removes itself when it fires.
            _clanModel.onUsersInfoLoad -= loadMembers;
            _clanModel.onUsersInfoLoad += loadMembers;
			_clanModel.loadClanMembers(members);

			_homeThread.instance.execute(_=>
			{
				updateCoroutine(_clanEvent, _parts);
			});
		}

        /// <summary>
        /// Fills in the member object on entries of the current _memberList whose user id is found
        /// among the loaded members; entries with no match keep the member they already had.
        /// </summary>
        private void loadMembers()
        {
            _clanModel.onUsersInfoLoad -= loadMembers;

            if (_memberList != null)
            {
                var members = _playerState.instance.state.clan.members;
                var loadMembers = _clanModel.getLoadClanMembers(members);
                
                for (var i = 0; i < _memberList.Count; i++)
                {
                    var memberId = _memberList[i].userId;
                    var member = loadMembers.Find(currentMember => currentMember.user.id == memberId);
                    if (member != null)
                    {
                        _memberList[i].member = member;
                    }

                }
            }
        }

		private void updateCoroutine(ClanEventWrapper clanEvent, List<ClanQuestProgressPart> parts)
		{
			_view.changeLoading(false);
			_view.layoutParts();

			_view.setData(
				clanEvent.template.client.title,
				clanEvent.template.client.description,
				clanEvent.template.client.goal_title);

			// stageId is 1-based and, when parts exist, capped at the part count; e.g. getStageId
			// 4 with 3 parts gives min(5, 3) = 3.
			var stageId = clanEvent.getStageId() + 1;
			if (parts != null && parts.Count > 0)
				stageId = Math.Min(stageId, parts.Count);
			// Activated events show my additional reward and bars in info colors. Finished events
			// show the shared clan points and color the bars by win (stage > 0) or loss. Any other
			// state only clears the timer.
			if (clanEvent.state == ClanEventWrapper.ClanEventState.activated)
			{
				_view.setRewards(clanEvent.getCurrentStageReward(), clanEvent.getMyAdditionalReward(), false);
				createParts(clanEvent, parts);

				_view.setProgress(clanEvent.eventData.value, clanEvent.getStageGoal(), clanEvent.getPlayerValue(), stageId);
				_view.setTimer(clanEvent.getRemainDuration());
			}
			else if (clanEvent.state == ClanEventWrapper.ClanEventState.finished)
			{
				_view.setRewards(clanEvent.getCurrentStageReward(), clanEvent.eventData.rewards.shared != null ? clanEvent.eventData.rewards.shared.clan_points : 0, true);
				createParts(clanEvent, parts, clanEvent.getStageId() > 0);

				_view.setProgress(clanEvent.eventData.value, clanEvent.getStageGoal(), clanEvent.getPlayerValue(), stageId);
				_view.setTimer(0);
			}
			else
			{
				_view.setTimer(0);
			}

			_memberList = new List<EventMemberInfo>();
			var members = _playerState.instance.state.clan.members;
			var loadedMembers = _clanModel.getLoadClanMembers(members);
			// A copy of the event data gets zero entries added for members who have none, so every
			// current member is listed; non-members appear only with a nonzero diff.
			var data = new Dictionary<string, ClanEventUserData>(clanEvent.eventData.data);
			foreach (var user in members)
			{
				if (!data.ContainsKey(user.Key))
				{
					data.Add(user.Key, new ClanEventUserData
					{
						count = 0,
						diff  = 0
					});
				}
			}

			foreach (var user in data)
			{
				var isClanMember = members.ContainsKey(user.Key);
				if (user.Value.diff == 0 && !isClanMember)
					continue;
				var isPlayer = user.Key == _playerState.instance.id;
				// The player gets the shared clan points only when the event is finished and
				// shared rewards exist; everyone else gets getAdditionalReward. A member who is
				// not loaded gets a blank GOClanMember.
				_memberList.Add(new EventMemberInfo
				{
					userId = user.Key,
					isClanMember = isClanMember,
					points = user.Value.diff,
					reward = (isPlayer && clanEvent.state == ClanEventWrapper.ClanEventState.finished) && clanEvent.eventData.rewards.shared != null ? clanEvent.eventData.rewards.shared.clan_points : clanEvent.getAdditionalReward(user.Key),
					member = loadedMembers.Find(currentMember => currentMember.user.id == user.Key) ?? new GOClanMember(),
					pointsLoc = clanEvent.template.client.goal_title,
				});
			}
			// Orders by points, highest first. On a tie, entries that both have users go by name,
			// ascending. An entry without a user comes before one with a user.
			_memberList.Sort((m1, m2) =>
			{
				var compareTo = m2.points.CompareTo(m1.points);
				if (compareTo != 0)
					return compareTo;
				if (m1.member.user != null && m2.member.user != null)
				{
					return m1.member.user.data.name.CompareTo(m2.member.user.data.name);
				}

				if (m1.member.user == null && m2.member.user == null)
					return 0;

				if (m2.member.user == null)
					return 1;

				return -1;

			});
			// Positions are 1-based and follow the sorted order.
			for (var i = 0; i < _memberList.Count; i++)
			{
				_memberList[i].position = i + 1;
			}

			_view.setMembers(_memberList);
			// A finished event with stage > 0 uses ColorAction, a finished event with stage 0 uses
			// ColorWarning, and anything else uses ColorInfo.
			_view.setBackColor(clanEvent.state == ClanEventWrapper.ClanEventState.finished && clanEvent.getStageId() > 0 ? GUIConstant.ColorAction : (clanEvent.state == ClanEventWrapper.ClanEventState.finished && clanEvent.getStageId() == 0 ? GUIConstant.ColorWarning : GUIConstant.ColorInfo));
			TheGame.ioc.getClass<IGameEffects>().unblockInput(sender: BlockSender.ClanEvent);

			// The first flag is set for a finished event past stage 0, and the second for a
			// finished event at stage 0.
			_view.updateButtons(clanEvent.state == ClanEventWrapper.ClanEventState.finished && clanEvent.getStageId() > 0, clanEvent.state == ClanEventWrapper.ClanEventState.finished && clanEvent.getStageId() == 0);
			_view.updateImagePosition(clanEvent.state != ClanEventWrapper.ClanEventState.finished);
		}

		/// <summary>
		/// Splits the event total over the range steps. addVal, the part not from the player, fills
		/// each step first as currentMainVal, and the player's value then fills the space left as
		/// currentAddVal. E.g. range starts 0, 100, 300 with a total of 250, of which the player
		/// has 60: step one gets 100 + 0 and is full, and step two gets 90 + 60 of 200. Only
		/// incomplete steps get a reward, the difference of the index-2 values.
		/// </summary>
		private void createParts(ClanEventWrapper clanEvent, List<ClanQuestProgressPart> parts, bool? isWin = null)
		{
			var mainVal = clanEvent.getPlayerValue();
			var addVal  = clanEvent.eventData.value - mainVal;

			for (var i = 0; i < clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague).Count - 1; i++)
			{
				var start = clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague)[i];
				var end   = i < clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague).Count - 1 ? clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague)[i + 1] : clanEvent.template.getCurrentRanges(_leagueModel.instance.myLeague)[i];

				var goal           = (int) end[0] - (int) start[0];
				var currentMainVal = 0;
				var currentAddVal  = 0;
				var maxAddVal      = goal;
				if (addVal > 0)
				{
					currentMainVal =  addVal > maxAddVal ? maxAddVal : addVal;
					addVal      -= currentMainVal;
					maxAddVal   -= currentMainVal;
				}
				if (addVal <= 0)
				{
					currentAddVal = mainVal > maxAddVal ? maxAddVal : mainVal;
					mainVal = mainVal - currentAddVal;
				}

				if (currentMainVal+ currentAddVal >= goal)
				{
					parts[i].setProgress(goal, currentMainVal, currentAddVal);
				}
				else
				{
					parts[i].setProgress(goal, currentMainVal, currentAddVal, (int) end[2] - (int) start[2]);
				}

				// With isWin set, both bars use ColorAction on a win and ColorWarning on a loss;
				// without it they use the info colors.
				if (isWin.HasValue)
					parts[i].setProgressColor(isWin.Value ? GUIConstant.ColorAction : GUIConstant.ColorWarning, isWin.Value ? GUIConstant.ColorAction : GUIConstant.ColorWarning);
				else
					parts[i].setProgressColor(GUIConstant.ColorInfo, GUIConstant.ColorInfoAdditional);
			}
		}
	}
}
