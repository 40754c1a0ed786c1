/*
 * Keeps client-side timers for time-limited parts of the player state and asks the server to
 * re-check them when they expire. Each UserStateHandler method receives the changed keys of one
 * state branch. It passes that branch, a filter for entries with a running timer and a function
 * giving each entry's end timestamp to scheduleNextUpdateForDictionary. That method schedules a
 * task on _modelsScheduleUpdater at the earliest end time; the task builds a check message and
 * then calls back into the method for the next timer. The tech tree uses its own self-rescheduling
 * task, and Dispose and restart cancel all pending tasks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Game.Quest;
using Game.Ship;
using Game.TechTree;
using Server;


namespace Game{
	public class CooldownsUpdateModelServiceInitializer : IServiceInitializer {
		public void registerServices( IIoC ioc ) {
			// Binds ICooldownsUpdateModel to this model in the container.
			ioc.register<ICooldownsUpdateModel, CooldownsUpdateModel>();
		}
	}

	public class CooldownsUpdateModel : ServerModel, ICooldownsUpdateModel{
		/// <summary>
		/// Each ID names the player-state branch its handler watches and also keys the scheduled
		/// task for that branch.
		/// </summary>
		private const string HeroesID = "heroes.by_id";
		private const string MercsID = "mercs";

        private const string SchedulerEventID = "scheduler_events";
        
        private const string HeroTasksID = "hero_tasks.active";

		private const string QuestsCooldownsID = "quests.on_cooldown";
		private const string QuestsCurrentID = "quests.current";
		
		private const string PvPShipsID = "pvp_ships";

		private const string OffersCurrentID = "offers.current";
		private const string OffersCooldownsID = "offers.on_coldown";
        
        private const string TechTreeID = "tech_tree";

        private const string SubscriptionsID = "subscriptions.active";

        /// <summary>
        /// Resolved on first use through instance rather than in the constructor.
        /// </summary>
        private readonly LazyInjection<IQuestLibrary> _questLibrary = new LazyInjection<IQuestLibrary>();
        private readonly LazyInjection<ISimpleLibrary<PvPShipsTemplate>> _pvpShipsLibrary = new LazyInjection<ISimpleLibrary<PvPShipsTemplate>>();
        private readonly LazyInjection<ITechTreeModel> _techTreeModel = new LazyInjection<ITechTreeModel>();

        private readonly IModelsScheduleUpdater _modelsScheduleUpdater;
		private readonly IPlayerState _playerState;
        private readonly IServerTime _serverTime;
        
        public CooldownsUpdateModel( IModelsScheduleUpdater modelsScheduleUpdater, ILog log, IServer server, IPlayerState playerState, IServerTime serverTime )  : base(log, server, true){
            _modelsScheduleUpdater = modelsScheduleUpdater;
            _playerState = playerState;
            _serverTime = serverTime;
		}

		public override void Dispose() {
			// Pending timers are cancelled before the base model is disposed.
			_modelsScheduleUpdater.cancelAll();
            base.Dispose();
		}

		public void restart () {
            _modelsScheduleUpdater.cancelAll();
		}

		[UserStateHandler(HeroesID)]
		public void heroesChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			// Times heroes that have a stamina timer and are not on duty. The check message lists
			// the hero IDs whose stamina timestamp is due.
			scheduleNextUpdateForDictionary( HeroesID, "heroes", _playerState.state.heroes.by_id, Value => Value.stamina_timestamp > 0 && !Value.isOnDuty(),
                                            (Key, Value) => Value.stamina_timestamp, true, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(MercsID)]
		public void mercsChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			// Mercs that are not on duty are timed until expired_at.
			scheduleNextUpdateForDictionary( MercsID, MercsID, _playerState.state.mercs, Value => !Value.isOnDuty(),
											(Key, Value) => Value.expired_at, true, serverEvent.Keys.ToList() );
		}

        [UserStateHandler(HeroTasksID)]
		public void heroTasksChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			// Only running tasks with a known end are timed, and the check is sent without IDs.
			scheduleNextUpdateForDictionary( HeroTasksID, "hero_tasks", _playerState.state.hero_tasks.active, Value => Value.status == HeroTaskData.Status.run && Value.ending_at > 0, 
				    						(Key, Value) => Value.ending_at, false, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(QuestsCooldownsID)]
		public void questsCooldownChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			scheduleNextUpdateForDictionary( QuestsCooldownsID, "quests", _playerState.state.quests.on_cooldown, Value => Value.cooldown_at > 0,
											(Key, Value) => Value.cooldown_end_at, true, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(QuestsCurrentID)]
		public void questsActiveChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}
			// The library is fetched once and captured. The end time is the start plus the quest
			// template's duration, so a start of 1000 with a duration of 600 gives 1600.
			IQuestLibrary lib = _questLibrary.instance;
			scheduleNextUpdateForDictionary( QuestsCurrentID, "quests", _playerState.state.quests.current, Value => Value.start_quest > 0,
											(Key, Value) => Value.start_quest + lib.itemById(Key).duration, true, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(PvPShipsID)]
		public void pvpShipsChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			ISimpleLibrary<PvPShipsTemplate> lib = _pvpShipsLibrary.instance;
			// Ship end times are computed the same way, from start plus the template duration,
			// with no ID list.
			scheduleNextUpdateForDictionary( PvPShipsID, PvPShipsID, _playerState.state.pvp_ships, Value => Value.start > 0,
											(Key, Value) => Value.start + lib.itemById(Key).duration, false, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(OffersCurrentID)]
		public void offersCurrentChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			// Offers flagged as last chance are left untimed.
			scheduleNextUpdateForDictionary( OffersCurrentID, "offers", _playerState.state.offers.current, Value => Value.started_at > 0 && Value.is_last_chance != 1,
											(Key, Value) => Value.ends_at, false, serverEvent.Keys.ToList() );
		}

		[UserStateHandler(OffersCooldownsID)]
		public void offersCooldownChanges( Dictionary<string, object> serverEvent ) {
			if( serverEvent == null ) {
				return;
			}

			scheduleNextUpdateForDictionary( OffersCooldownsID, "offers", _playerState.state.offers.on_coldown, Value => Value.started_at > 0 && Value.is_last_chance != 1,
											(Key, Value) => Value.ends_at, false, serverEvent.Keys.ToList() );
		}
        
        [UserStateHandler(SubscriptionsID)]
        public void subscriptionsChanges( Dictionary<string, object> serverEvent ) {
            if( serverEvent == null ) {
                return;
            }
            // A subscription is timed only while expired_at plus one day (86400 seconds) is still
            // ahead of the current server time. Its next accrual time is shifted by the
            // server-minus-client offset.
            scheduleNextUpdateForDictionary( SubscriptionsID, "subscriptions", _playerState.state.subscriptions.active, Value => Value.expired_at > 0  && Value.last_accure > 0 &&
                                        Value.expired_at + 86400L > Common.Utils.dateTimeToUnixTimeStamp(_serverTime.nowClientOnServer),
                                        (Key, Value) => Value.nextAccure + (_serverTime.serverOffset - _serverTime.clientOffset), false, serverEvent.Keys.ToList());
        }

        [UserStateHandler(TechTreeID)]
        public void tech_treeChanges( Dictionary<string, object> serverEvent ) {
            // Ignores the event contents, including null, and recomputes the timer from the tech
            // tree model.
            updateTechTreeBuffsScheduler();
        }

        private void updateTechTreeBuffsScheduler(){
            // Cancelling first leaves no stale task when no buff is upgrading any more.
            _modelsScheduleUpdater.cancelTask( TechTreeID );
            
            long time = 0;
            string buffID = _techTreeModel.instance.getUpgradingBuff( out time);
            if( !string.IsNullOrEmpty( buffID ) ) {
                // When the task fires, it sends a tech tree check and calls this method again to
                // pick up the next upgrading buff.
                _modelsScheduleUpdater.sheduleTask( TechTreeID, time,
                                                    () => new Data.Server.Game.TechTree.SMCheck(),
                                                    () => updateTechTreeBuffsScheduler()
                                                  );
            }
        }

        [UserStateHandler(SchedulerEventID)]
        public void couplingChanges( Dictionary<string, object> serverEvent ) {
            if(serverEvent == null ) {
                return;
            }

            // The single coupling is wrapped into currentCoupling, keyed by its id, so the
            // dictionary scheduler can time it.
            if(_playerState.state.scheduler_events != null && 
               _playerState.state.scheduler_events.coupling != null && 
               _playerState.state.scheduler_events.coupling.id != null)
            {
                _playerState.state.scheduler_events.currentCoupling = new Dictionary<string, Coupling>{{ _playerState.state.scheduler_events.coupling.id, _playerState.state.scheduler_events.coupling }};
            }

            // Without a coupling dictionary there is nothing to time, and any existing task is
            // left untouched.
            if(_playerState.state.scheduler_events == null || _playerState.state.scheduler_events.currentCoupling == null) {
                return;
            }

            // No check list is passed, so every coupling is considered. Only running ones with a
            // non-empty sent pair and no reward yet are timed, until the pair's ending_at.
            scheduleNextUpdateForDictionary(SchedulerEventID,"coupling", _playerState.state.scheduler_events.currentCoupling , Value => Value != null &&  
                        Value.status == SchedulerStatus.run && Value.sended != null && Value.sended.pair != null && Value.sended.pair.Count > 0 && Value.reward != null && Value.reward.reward == null , (Key, Value) => 
                        Value.sended.ending_at, false);
                    }

        private void scheduleNextUpdateForDictionary<T>( string taskID, string checkID, Dictionary<string, T> dictionary, 
                                                        Func<T, bool> filterFunc, Func<string, T, long> timeStampCalcFunc, bool useCheckIDs, List<string> checkList = null ) {
          	// checkAll is true when no list is given or the list has at least as many keys as the
          	// dictionary. For example, 2 changed keys out of 5 entries limits the search to those
          	// 2.
          	bool checkAll = checkList == null || checkList.Count >= dictionary.Count;
			if( checkList == null ) {
				checkList = new List<string>( dictionary.Keys );
			}
			// timers is lazy, so Any, Min and Where below each run the filter over the dictionary
			// again.
			IEnumerable<KeyValuePair<string, T>> timers = dictionary.Where( e => filterFunc( e.Value ) && ( checkAll || checkList.Contains( e.Key ) ) );

			// Reschedules over the whole dictionary with no check list. It serves as the task's
			// completion callback and as the fallback below.
			Action scheduleNewTask = () => scheduleNextUpdateForDictionary( taskID, checkID, dictionary, filterFunc, timeStampCalcFunc, useCheckIDs );
			// With no timed entries, a full scan cancels the task. A partial scan instead falls
			// back to a full rescan, because unchanged entries may still be running.
			if( !timers.Any() ) {
				if( checkAll ) {
					_modelsScheduleUpdater.cancelTask( taskID );
				} else {
					scheduleNewTask();
				}
				return;
			}

			long time;
			time = timers.Min( e => timeStampCalcFunc( e.Key, e.Value ) );

			List<string> ids = null;
			if( useCheckIDs ) {
				// Example: end times of 100, 150 and 300 with now at 200 give time 100, checkTime
				// 200 and the IDs of the first two entries. With now at 50, only the entry ending
				// at 100 is listed.
				long checkTime = Math.Max( time, _serverTime.nowTimestamp );
				ids = timers.Where( e => timeStampCalcFunc( e.Key, e.Value ) <= checkTime ).Select( e => e.Key ).ToList();
			}
			// The IDs are captured now, so the message lists the entries that were due when the
			// task was scheduled, not when it fires.
			Func<SMBase> getCheckAction = () => {
				return useCheckIDs ? (SMBase)new SMCheckWithIDs( checkID, ids ) : new SMCheck( checkID );
			};
			_modelsScheduleUpdater.sheduleTask(taskID, time, getCheckAction, scheduleNewTask);
		}
	}
}
