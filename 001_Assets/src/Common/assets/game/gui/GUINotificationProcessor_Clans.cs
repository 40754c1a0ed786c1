/*
 * Keeps clan GUI notifications in step with the player state and with the clan, log and league
 * models. It produces two kinds of output: badge sets, where notificationsForType passes the full
 * list of ids for a type, and one-shot pop-ups, which are queued with enqueue. The constructor
 * tracks only invites. The remaining state paths are tracked once the clan model first reports its
 * data complete, and several handlers are then called with nulls to build badges from the current
 * state. Before/after handler pairs snapshot invite keys and war statuses so that only changes
 * raise pop-ups, and a scheduler task fires when the war attack cooldown ends.
 */
using System;
using System.Collections.Generic;

using Common;

using Data.GameObjects.Clan;

using Game.Clan;
using Game.Clan.Event;

using GameGUI.Windows.Clan;

using Server;


namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Clans : GUINotificationProcessor
	{
		/// <summary>
		/// Player-state paths that the handlers subscribe to through stateChangeTrack and
		/// unsubscribe from in Dispose.
		/// </summary>
		private const string ClanInvite            = "clan.invites";
		private const string ClanRequest           = "clan.requests";
		private const string ClanStore             = "clan.store";
		private const string ClanEventFinished     = "clan.events_finished";
		private const string ClanEventStart        = "clan.events";
		private const string ClanStash             = "clan.stash";
		private const string ClanWar               = "clan.wars";
		private const string ClanJoinRequestHistory = "clan.join_request_history";

		readonly LazyInjection<IClanModel>	  _clanModel = new LazyInjection<IClanModel>();
		readonly LazyInjection<IClanLogModel> _logModel  = new LazyInjection<IClanLogModel>();
		readonly LazyInjection<ILeagueModel>  _leagueModel  = new LazyInjection<ILeagueModel>();
		readonly LazyInjection<Game.ISimpleLibrary<ClanEventTemplate>> _clanEventLibrary = new LazyInjection<Game.ISimpleLibrary<ClanEventTemplate>>();

		readonly Game.IPlayerState _playerState;
		readonly IScheduler        _scheduler;
		readonly IServerTime        _serverTime;
		/// <summary>
		/// The pending cooldown task. reScheduleCooldownNotification cancels and replaces it, and
		/// Dispose removes it.
		/// </summary>
		ISchedulerTask             _schedulerTaskClanAvalibleAttackNotification;

		/// <summary>
		/// War status per war key, recorded by onClanWarsBefore and compared in onClanWarsAfter. It
		/// is nullable so that a war missing from the snapshot reads as null.
		/// </summary>
		Dictionary<string, ClanWarStatus?> _clanWarStatusBeforeValues = new Dictionary<string, ClanWarStatus?>();
		/// <summary>
		/// The first onClanWarsAfter call that comes with no earlier before-call only sets this
		/// flag and raises nothing.
		/// </summary>
		bool _clanWarStatusInited;

		/// <summary>
		/// Invite keys held before an invites change. onClanInvitesChangeAfter compares against
		/// them to find new invites.
		/// </summary>
		List<string> _invitesPrev = new List<string>();

		public GUINotificationProcessor_Clans(IGUINotificationAggregator guiNotificationAggregator, ILog log, IServer server, Game.IPlayerState playerState, IScheduler scheduler, IServerTime serverTime) : base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;
			_scheduler = scheduler;
			_serverTime = serverTime;

			// Invite badges are the only tracking set up before clan data arrives. The direct call
			// with nulls builds the badge from the current invites.
			stateChangeTrack(ClanInvite, onClanInvitesChange);
			onClanInvitesChange(null, null);

			_clanModel.instance.onClanGetDataComplete	    += clanReceivedDataComplete;
			// onPlayerClanUpdate supplies a GOClan, so it goes through the playerClanUpdates
			// adapter, while the destroyed and members events call playerClanUpdate directly.
			_clanModel.instance.onPlayerClanUpdate		    += playerClanUpdates;
			_clanModel.instance.onClanDestroed			    += playerClanUpdate;
			_clanModel.instance.onClanMemebersUpdate        += playerClanUpdate;

			_logModel.instance.onClanLogUpdate 				+= onClanLogUpdate;

			_leagueModel.instance.onDivisionUpdate 			+= onDivisionUpdate;
		}

		/// <summary>
		/// Unsubscribes the model events, including onClanInfoLeagueReceived, which only
		/// reScheduleCooldownNotification attaches. It then cancels every state tracker set up in
		/// the constructor or in clanReceivedDataComplete and removes the cooldown task.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if(_leagueModel.safeInstance != null)
			{
				_leagueModel.safeInstance.onClanInfoLeagueReceived -= onClanInfoLeagueReceived;
				_leagueModel.safeInstance.onDivisionUpdate -= onDivisionUpdate;
			}
			if(_clanModel.safeInstance != null)
			{
				_clanModel.safeInstance.onClanGetDataComplete	   -= clanReceivedDataComplete;
				_clanModel.safeInstance.onPlayerClanUpdate		   -= playerClanUpdates;
				_clanModel.safeInstance.onClanDestroed			   -= playerClanUpdate;
				_clanModel.safeInstance.onClanMemebersUpdate       -= playerClanUpdate;
			}
			if(_logModel.safeInstance != null)
			{
				_logModel.instance.onClanLogUpdate     -= onClanLogUpdate;
			}
			stateChangeTrackCancel(ClanRequest, onClanJoinRequest);
			stateChangeTrackCancel(ClanRequest, onClanJoinRequestNotif);
			stateChangeTrackCancel(ClanStore, onClanStoreChange);
			stateChangeTrackCancel(ClanEventFinished, onClanEventFinished);
			stateChangeTrackCancel(ClanEventFinished, onClanBossFinished);
			stateChangeTrackCancel(ClanEventFinished, onClanEventFinishChangeNotif);
			stateChangeTrackCancel(ClanEventStart, onClanBossStarted);
			stateChangeTrackCancel(ClanEventStart, onClanEventChangeNotif);
			stateChangeTrackCancel(ClanStash, onClanStashAvailable);
			stateChangeTrackCancel(ClanStash, onClanStashAvailableNotif);
			stateChangeTrackCancel(ClanWar, onClanWarsBefore, onClanWarsAfter);
			stateChangeTrackCancel(ClanWar, onClanWarNotif);
			stateChangeTrackCancel(ClanInvite, onClanInvitesChange);
			stateChangeTrackCancel(ClanInvite, onClanInvitesChangeBefore, onClanInvitesChangeAfter);
			stateChangeTrackCancel(ClanJoinRequestHistory, onClanRequestAccepted);
			_scheduler.remove(_schedulerTaskClanAvalibleAttackNotification);
		}
		
		/// <summary>
		/// Runs once, because it detaches itself first. It registers the deferred trackers. The
		/// calls with null that follow some registrations rebuild badges from the current state,
		/// while the handlers with no such call react only to later changes.
		/// </summary>
		void clanReceivedDataComplete()
		{
			_clanModel.instance.onClanGetDataComplete	    -= clanReceivedDataComplete;

			stateChangeTrack(ClanRequest, onClanJoinRequest);
			stateChangeTrack(ClanRequest, onClanJoinRequestNotif);
			onClanJoinRequest(null, null);
			stateChangeTrack(ClanStore, onClanStoreChange);
			stateChangeTrack(ClanEventFinished, onClanEventFinished);
			onClanEventFinished(null, null);
			stateChangeTrack(ClanEventFinished, onClanBossFinished);
			onClanBossFinished(null, null);
			stateChangeTrack(ClanEventStart, onClanBossStarted);
			// Boss-start badges are seeded from the event library here, because onClanBossStarted
			// reads only newly added entries.
			clanBossesOnStart();
			stateChangeTrack(ClanEventFinished, onClanEventFinishChangeNotif);
			stateChangeTrack(ClanEventStart, onClanEventChangeNotif);
			stateChangeTrack(ClanStash, onClanStashAvailable);
			stateChangeTrack(ClanStash, onClanStashAvailableNotif);
			onClanStashAvailable(null, null);
			stateChangeTrack(ClanWar, onClanWarNotif);
			stateChangeTrack(ClanWar, onClanWarsBefore, onClanWarsAfter);
			onClanWarNotif(null, null);
			stateChangeTrack(ClanInvite, onClanInvitesChangeBefore, onClanInvitesChangeAfter);
			stateChangeTrack(ClanJoinRequestHistory, onClanRequestAccepted);

			// The league season check and the cooldown scheduling need clan data, so they run only
			// at this point.
			checkLeagueEndSeason();
			reScheduleCooldownNotification();
		}

		/// <summary>
		/// Runs once per request, since it detaches itself. It finds the player's clan by comparing
		/// the clan id as a string and reads the expiry of its "war_attack" cooldown as a unix
		/// timestamp. For example, an expiry 90 s after the server time schedules
		/// onClanAttackAvailable in 90000 ms. An expiry of zero, an expiry already passed, or a
		/// missing clan or cooldown schedules nothing.
		/// </summary>
		void onClanInfoLeagueReceived(List<GOClanMeta> clans)
		{
			_leagueModel.instance.onClanInfoLeagueReceived -= onClanInfoLeagueReceived;
			GOClanMeta clan = clans.Find(c => c.clanInfo.id.ToString() == _playerState.state.clan.id);
			if(clan != null && clan.cooldowns != null && clan.cooldowns.ContainsKey("war_attack"))
			{
				long expiredAt = clan.cooldowns["war_attack"].expired_at;
				if(expiredAt > 0)
				{
					TimeSpan time = Utils.unixTimeStampToDateTime(expiredAt) -_serverTime.now;
					if(time.TotalMilliseconds > 0.0d)
					{
						_schedulerTaskClanAvalibleAttackNotification = _scheduler.schedule((int)time.TotalMilliseconds, onClanAttackAvailable, null);
					}
				}
			}
		}

		/// <summary>
		/// Queues the attack-available pop-up under the fixed id "war".
		/// </summary>
		void onClanAttackAvailable(object obj)
		{
			NotificationQueueItemData item = new NotificationQueueItemData
			{
				type = NotificationQueueItemData.Type.ClanAttackAvailable,
				id = "war"
			};
			_guiNotificationAggregator.enqueue(item);
		}

		/// <summary>
		/// Only players with the canStartWar right get this. Any pending task is removed, and the
		/// handler is detached and then re-attached so it is never subscribed twice. The division
		/// request then delivers its answer to onClanInfoLeagueReceived, which schedules the new
		/// task.
		/// </summary>
		void reScheduleCooldownNotification()
		{
			if(!ClanGOHelper.PlayerRights.canStartWar)
			{
				return;
			}
			if(_schedulerTaskClanAvalibleAttackNotification != null)
			{
				_scheduler.remove(_schedulerTaskClanAvalibleAttackNotification);
				_schedulerTaskClanAvalibleAttackNotification = null;
			}
			_leagueModel.instance.onClanInfoLeagueReceived -= onClanInfoLeagueReceived;
			_leagueModel.instance.onClanInfoLeagueReceived += onClanInfoLeagueReceived;
			_leagueModel.instance.getDivisionInfo();
		}

		/// <summary>
		/// A player in a clan has no use for invite badges, and join badges are kept only for a
		/// player who can apply requests. A player outside any clan loses every clan badge type.
		/// </summary>
		void playerClanUpdate()
		{
			if(ClanGOHelper.isPlayerInClan)
			{
				_guiNotificationAggregator.removeNotifications(NotificationType.ClanInvite);
				if(!ClanGOHelper.PlayerRights.canApplyRequest)
				{
					_guiNotificationAggregator.removeNotifications(NotificationType.ClanJoin);
				}
				return;
			}

			_guiNotificationAggregator.removeNotifications(NotificationType.ClanBossFinished);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanBossStart);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanEvent);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanJoin);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanShop);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanStash);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanWar);
			_guiNotificationAggregator.removeNotifications(NotificationType.ClanLeagueEndSeason);
		}

		void playerClanUpdates(GOClan clan)
		{
			playerClanUpdate();
		}

		/// <summary>
		/// Rebuilds the invite badge set from the current invite keys. When invites is null the
		/// list is empty.
		/// </summary>
		void onClanInvitesChange(string path, Dictionary<string, object> state)
		{
			List<string> ids = new List<string>();
			if(_playerState.state.clan.invites != null)
			{
				foreach(var invate in _playerState.state.clan.invites)
				{
					ids.Add(invate.Key);
				}
			}
			_guiNotificationAggregator.notificationsForType(NotificationType.ClanInvite, ids);
		}

		/// <summary>
		/// The snapshot is cleared first. A null state therefore leaves it empty.
		/// </summary>
		void onClanInvitesChangeBefore(string message, Dictionary<string, object> state)
		{
			_invitesPrev.Clear();
			if(state == null) return;

			if(_playerState.state.clan != null && _playerState.state.clan.invites != null)
			{
				_invitesPrev.AddRange(_playerState.state.clan.invites.Keys);
			}
		}

		/// <summary>
		/// Queues a pop-up for each invite key that was not in the snapshot. For example, before
		/// {a,b} and now {b,c} gives one item, for c. Removed invites raise nothing. A null state
		/// returns early.
		/// </summary>
		void onClanInvitesChangeAfter(string message, Dictionary<string, object> state)
		{
			if(state == null) return;

			if(_playerState.state.clan != null && _playerState.state.clan.invites != null)
			{
				List<string> invitesNow = new List<string>(_playerState.state.clan.invites.Keys);
				for(int i=0; i < invitesNow.Count; i++)
				{
					if(!_invitesPrev.Contains(invitesNow[i]))
					{
						NotificationQueueItemData item = new NotificationQueueItemData
						{
							type = NotificationQueueItemData.Type.ClanInviteReceive,
							id = invitesNow[i]
						};
						_guiNotificationAggregator.enqueue(item);
					}
				}
			}
		}

		/// <summary>
		/// Queues ClanRequestAccepted when the player is in a clan and the join request history
		/// holds that clan's id.
		/// </summary>
		void onClanRequestAccepted(string message, Dictionary<string, object> after)
		{
			var clan = _playerState.state.clan;
			if(ClanGOHelper.isPlayerInClan && _playerState.state.clan.join_request_history.ContainsKey(clan.id))
			{	
				NotificationQueueItemData item = new NotificationQueueItemData
				{
					type = NotificationQueueItemData.Type.ClanRequestAccepted,
					id = clan.id
				};
				_guiNotificationAggregator.enqueue(item);
				return;
			}
		}

		/// <summary>
		/// For members with the canApplyRequest right, the join badge set becomes the keys of
		/// requests that are clan_join and open. For other players nothing changes here, and
		/// playerClanUpdate handles clearing.
		/// </summary>
		void onClanJoinRequest(string path, Dictionary<string, object> state)
		{
			if(ClanGOHelper.isPlayerInClan && ClanGOHelper.PlayerRights.canApplyRequest)
			{
				List<string> ids = new List<string>();
				foreach(var request in _playerState.state.clan.requests)
				{
					if(request.Value.type == RequestType.clan_join &&
					   request.Value.status == RequestStatus.open)
					{
						ids.Add(request.Key);
					}
				}
				_guiNotificationAggregator.notificationsForType(NotificationType.ClanJoin, ids);
			}
		}

		/// <summary>
		/// Reads the raw change dictionary. Keys already present in the typed requests are skipped.
		/// An entry raises a pop-up when its "status" is "open" and its "type" is either absent or
		/// "clan_join". Each entry is read as a dictionary with a "status" key.
		/// </summary>
		void onClanJoinRequestNotif(string message, Dictionary<string, object> state)
		{
			if(ClanGOHelper.isPlayerInClan && ClanGOHelper.PlayerRights.canApplyRequest)
			{
				foreach(var request in state)
				{
					if(!_playerState.state.clan.requests.ContainsKey(request.Key))
					{
						if((request.Value as Dictionary<string, object>)["status"] as string == "open")
						{
							if(!(request.Value as Dictionary<string, object>).ContainsKey("type") || (request.Value as Dictionary<string, object>).ContainsKey("type") && (request.Value as Dictionary<string, object>)["type"] as string == "clan_join")
							{
								NotificationQueueItemData item = new NotificationQueueItemData
								{
									type = NotificationQueueItemData.Type.ClanJoinRequest,
									id = request.Key
								};
								_guiNotificationAggregator.enqueue(item);
							}
						}
					}
				}
			}
		}

		void onClanStoreChange(string path, Dictionary<string, object> after)
		{
			// A refresh is detected when the incoming started_at differs from the stored one. The
			// badge id is the stored started_at value. A null change, or one without started_at,
			// does nothing.
			if(_playerState.state.clan.store != null && after != null && after.ContainsKey("started_at") && _playerState.state.clan.store.started_at != (after["started_at"] as string))
			{
				_guiNotificationAggregator.notificationsForType(NotificationType.ClanShop, new List<string>(){_playerState.state.clan.store.started_at});

				NotificationQueueItemData item = new NotificationQueueItemData
				{
					type = NotificationQueueItemData.Type.ClanStoreRefresh,
					id = "store"
				};
				_guiNotificationAggregator.enqueue(item);
			}
		}

		/// <summary>
		/// Each change key goes through MergeObject.getFieldName before it is looked up in
		/// events_finished. If events_finished is null, every entry counts as new. Boss templates
		/// map to ClanBossFinished and all others to ClanEventFinished.
		/// </summary>
		void onClanEventFinishChangeNotif(string message, Dictionary<string, object> after)
		{
			if(after != null)
			{
				foreach(var var in after)
				{
					if(_playerState.state.clan.events_finished == null || 
						(_playerState.state.clan.events_finished != null && !_playerState.state.clan.events_finished.ContainsKey(MergeObject.getFieldName(var.Key))))
					{
						ClanEventWrapper clanEvent = new ClanEventWrapper((var.Value as Dictionary<string, object>)["ident"] as string);

						NotificationQueueItemData item = new NotificationQueueItemData
						{
							type = (clanEvent.template.type == ClanEventType.boss) ? NotificationQueueItemData.Type.ClanBossFinished : NotificationQueueItemData.Type.ClanEventFinished,
							id = clanEvent.ident
						};
						_guiNotificationAggregator.enqueue(item);
					}
				}
			}
		}

		/// <summary>
		/// New events are considered only while the events map is non-empty. Only boss events raise
		/// a pop-up, and only for players without the canStartBoss right. Other event types never
		/// do.
		/// </summary>
		void onClanEventChangeNotif(string message, Dictionary<string, object> after)
		{
			if(after != null)
			{
				foreach(var var in after)
				{
					if(_playerState.state.clan.events != null && _playerState.state.clan.events.Count > 0 && !_playerState.state.clan.events.ContainsKey(MergeObject.getFieldName(var.Key)))
					{
						ClanEventWrapper clanEvent = new ClanEventWrapper((var.Value as Dictionary<string, object>)["ident"] as string);
						if(clanEvent.template.type == ClanEventType.boss && !ClanGOHelper.PlayerRights.canStartBoss)
						{
							NotificationQueueItemData item = new NotificationQueueItemData
							{
								type = NotificationQueueItemData.Type.ClanBossStarted,
								id = clanEvent.ident
							};
							_guiNotificationAggregator.enqueue(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// The badge set becomes the idents of finished events whose template type is quest.
		/// </summary>
		void onClanEventFinished(string path, Dictionary<string, object> state)
		{
			List<string> ids = new List<string>();
			foreach(var clanEvent in _playerState.state.clan.events_finished)
			{
				ClanEventWrapper clanEventWrapper = new ClanEventWrapper(clanEvent.Value.ident);
				if(clanEventWrapper != null && clanEventWrapper.template.type == ClanEventType.quest)
				{
					ids.Add(clanEvent.Value.ident);
				}
			}
			_guiNotificationAggregator.notificationsForType(NotificationType.ClanEvent, ids);
		}

		/// <summary>
		/// Finished boss events count only if their template region is in the player's opened
		/// regions.
		/// </summary>
		void onClanBossFinished(string path, Dictionary<string, object> state)
		{
			List<string> ids = new List<string>();
			foreach(var clanEvent in _playerState.state.clan.events_finished)
			{
				ClanEventWrapper clanEventWrapper = new ClanEventWrapper(clanEvent.Value.ident);
				if(clanEventWrapper != null && clanEventWrapper.template.type == ClanEventType.boss && _playerState.state.regions.opened.ContainsKey(clanEventWrapper.template.region))
				{
					ids.Add(clanEvent.Value.ident);
				}
			}
			_guiNotificationAggregator.notificationsForType(NotificationType.ClanBossFinished, ids);
		}

		/// <summary>
		/// Collects the idents of change entries whose raw key is not yet in events. Keys here are
		/// not passed through getFieldName.
		/// </summary>
		void onClanBossStarted(string path, Dictionary<string, object> after)
		{
			List<string> ids = new List<string>();
			
			if(after != null)
			{
				foreach(var var in after)
				{
					if(_playerState.state.clan.events != null && !_playerState.state.clan.events.ContainsKey(var.Key))
					{
						ids.Add((var.Value as Dictionary<string, object>)["ident"] as string);
					}
				}
			}
			onClanBossStartedImpl(ids);
		}

		/// <summary>
		/// Scans every template in the event library and keeps the boss templates whose wrapper
		/// state is activated.
		/// </summary>
		void clanBossesOnStart()
		{
			List<string> ids = new List<string>();
			List<string> keysList = _clanEventLibrary.instance.keys;
			foreach(string key in keysList)
			{
				ClanEventTemplate clanEvent = _clanEventLibrary.instance.itemById(key);
				if(clanEvent.type == ClanEventType.boss)
				{
					ClanEventWrapper clanEventWrapper = new ClanEventWrapper(key);
					if(clanEventWrapper.state == ClanEventWrapper.ClanEventState.activated)
					{
						ids.Add(key);
					}
				}
			}
			onClanBossStartedImpl(ids);
		}

		/// <summary>
		/// Filters the ids to boss templates in opened regions and passes the result as the whole
		/// ClanBossStart set, even when it is empty.
		/// </summary>
		void onClanBossStartedImpl(List<string> events)
		{
			List<string> ids = new List<string>();
			foreach(var var in events)
			{
				ClanEventWrapper clanEvent = new ClanEventWrapper(var);
				if(clanEvent.template.type == ClanEventType.boss && _playerState.state.regions.opened.ContainsKey(clanEvent.template.region))
				{
					ids.Add(var);
				}
			}
			_guiNotificationAggregator.notificationsForType(NotificationType.ClanBossStart, ids);
		}

		/// <summary>
		/// Sets the stash badge only while the salary list is non-empty. This method never passes
		/// an empty list; playerClanUpdate removes the badge when the player leaves.
		/// </summary>
		void onClanStashAvailable(string path, Dictionary<string, object> state)
		{
			if(_playerState.state.clan.stash != null && _playerState.state.clan.stash.salary != null && !_playerState.state.clan.stash.salary.isListEmpty)
			{
				_guiNotificationAggregator.notificationsForType(NotificationType.ClanStash, new List<string>(){"stash"});
			}
		}

		/// <summary>
		/// Queues a pop-up on every stash change while the salary is non-empty, so repeated changes
		/// queue repeated items.
		/// </summary>
		void onClanStashAvailableNotif(string message, Dictionary<string, object> state)
		{
			if(_playerState.state.clan.stash != null && _playerState.state.clan.stash.salary != null && !_playerState.state.clan.stash.salary.isListEmpty)
			{
				NotificationQueueItemData item = new NotificationQueueItemData
				{
					type = NotificationQueueItemData.Type.ClanStashAvailable,
					id = "stash"
				};
				_guiNotificationAggregator.enqueue(item);
			}
		}

		void onClanWarNotif(string path, Dictionary<string, object> state)
		{
		}

		/// <summary>
		/// Records each war's status before the change and marks the snapshot as set.
		/// </summary>
		void onClanWarsBefore(string message, Dictionary<string, object> before)
		{
			_clanWarStatusInited = true;
			_clanWarStatusBeforeValues.Clear();
			if(_playerState.state.clan.wars != null)
			{
				foreach(var clanWar in _playerState.state.clan.wars)
				{
					_clanWarStatusBeforeValues[clanWar.Key] = clanWar.Value.status;
				}
			}
		}

		/// <summary>
		/// Raises pop-ups only for wars whose status changed. A war absent from the snapshot
		/// compares as null, so any status on a new war counts. Other statuses map to no type and
		/// raise nothing. Every item shares the id "war". The cooldown task is rescheduled after
		/// every change.
		/// </summary>
		void onClanWarsAfter(string message, Dictionary<string, object> after)
		{
			if(!_clanWarStatusInited)
			{
				_clanWarStatusInited = true;
				return;
			}

			if(_playerState.state.clan.wars != null)
			{
				foreach(var clanWar in _playerState.state.clan.wars)
				{
					ClanWarStatus? status = _clanWarStatusBeforeValues.ContainsKey(clanWar.Key) ? _clanWarStatusBeforeValues[clanWar.Key] : null;
					if(status == clanWar.Value.status)
					{
						continue;
					}

					NotificationQueueItemData.Type? type = null;
					switch(clanWar.Value.status)
					{
					case ClanWarStatus.prepared: // Идет подготовка к навдению
							// If the player's clan is the attacker, the preparation is its own, so
							// PrepareStarted is used; otherwise UnderAttack.
							if(clanWar.Value.attacker == _playerState.state.clan.id)
							{
								type = NotificationQueueItemData.Type.ClanPrepareStarted;
							}
							else
							{
								type = NotificationQueueItemData.Type.ClanUnderAttack;
							}
							break;
					case ClanWarStatus.battle:
							type = NotificationQueueItemData.Type.ClanAttackStarted;
							break;
					case ClanWarStatus.finish:
							type = NotificationQueueItemData.Type.ClanAttackFinished;
							break;
					}

					if(type != null)
					{
						NotificationQueueItemData item = new NotificationQueueItemData
						{
							type = type.Value,
							id = "war"
						};
						_guiNotificationAggregator.enqueue(item);
					}
				}
			}
			reScheduleCooldownNotification();
		}

		private void onDivisionUpdate()
		{
			checkLeagueEndSeason();
		}

		private void onClanLogUpdate()
		{
			checkLeagueEndSeason();
		}

		/// <summary>
		/// getLastLeagueStash returns a pair, and a key above zero sets the badge with that key as
		/// the id, for example 3 gives "3". A zero or negative key leaves the badge unchanged.
		/// </summary>
		private void checkLeagueEndSeason()
		{
			KeyValuePair<int, int> league = _leagueModel.instance.getLastLeagueStash();
			if(league.Key > 0)
			{
				_guiNotificationAggregator.notificationsForType(NotificationType.ClanLeagueEndSeason, new List<string>(){league.Key.ToString()});
			}
		}
	}
}
