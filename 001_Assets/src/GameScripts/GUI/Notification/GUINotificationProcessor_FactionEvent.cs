/*
 * Turns scheduler_events state changes into faction event notifications. Before each change it
 * takes a snapshot of availability, milestone, goals already met and faction. After the change it
 * compares with the new state and queues start, finish, goal-done and milestone-done
 * notifications, then rebuilds the reward badge. The milestone reached by the last check is
 * remembered between updates, so milestones reached on the client but not yet advanced on the
 * server are not announced twice. Dispose removes both hooks.
 */
using Data.GameObjects;
using Game;
using Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameGUI.Notification
{    
    public class GUINotificationProcessor_FactionEvent : GUINotificationProcessor
    {
        private const string LogTag = "GUINotificationAggregator";
        private const string FactionEventPath = "scheduler_events";
        
        private readonly IPlayerState _playerState;
        private readonly Game.FactionEvent.IFactionEventModel _model;
        /// <summary>
        /// Availability as of the last snapshot; the after-hook also stores it at its end, so it
        /// carries over to the next message.
        /// </summary>
        private bool _isEventActiveBefore;

        /// <summary>
        /// The server's cur_milestone as of the before-hook.
        /// </summary>
        private int _mailstoneBefore;
        /// <summary>
        /// The larger of the server milestone and the last computed milestone, so the milestone
        /// loop starts past anything already announced.
        /// </summary>
        private int _mailstoneBeforeWithMemory;
        /// <summary>
        /// Result of getMilestoneAfterCheck from the previous after-hook; it is reset to 0 when an
        /// event finishes or the faction changes.
        /// </summary>
        private int _mailstoneAfterCheck;

        /// <summary>
        /// Ids of goals met but not yet marked done, kept across updates so each goal is announced
        /// once; cleared when the server milestone advances.
        /// </summary>
        private List<string> _goalsDoneBefore;

        private GOHeroFaction? _current_faction = null;

        /// <summary>
        /// Refreshes the cached faction from the model while an event is available with a defined
        /// faction. Otherwise it returns the last cached value, so a finish can still name the
        /// faction that ended.
        /// </summary>
        private GOHeroFaction? current_faction
        {
            get
            {
                GOHeroFaction? faction = _model.isEventAvalible() ? (GOHeroFaction?)_model.faction_event.getFaction() : null;
                if (faction.HasValue && faction.Value != GOHeroFaction.undefined)
                {
                    if (!_current_faction.HasValue || faction.Value != _current_faction.Value)
                    {
                        _current_faction = faction;
                    }
                }
                return _current_faction;
            }
        }

        public GUINotificationProcessor_FactionEvent(IGUINotificationAggregator guiNotificationAggregator, ILog log, IServer server, IPlayerState playerState, Game.FactionEvent.IFactionEventModel model)
            : base(guiNotificationAggregator, log, server)
        {
            _playerState = playerState;
            _model = model;

            // Both hooks are called for every scheduler_events change and return early unless the
            // message touches a faction key.
            stateChangeTrack(FactionEventPath, onFactionEventBefore, onFactionEventAfter);
        }

        public override void Dispose()
        {
            base.Dispose();

            stateChangeTrackCancel(FactionEventPath, onFactionEventBefore, onFactionEventAfter);
        }

        private void onFactionEventBefore(string command, Dictionary<string, object> message)
        {
            if (!_model.isMessageChangeModel(message))
                return;

            _isEventActiveBefore = _model.isEventAvalible();
            if (_isEventActiveBefore)
            {
                _mailstoneBefore = _model.faction_event.cur_milestone;
                // Example: the server is at 1 and the last check reached 3, so the milestone loop
                // later starts at 3 and milestones 1 and 2 are not announced again.
                _mailstoneBeforeWithMemory = Math.Max(_mailstoneBefore, _mailstoneAfterCheck);
                List<string> goalsDone = getGoalsDone(_model.faction_event);
                // Goal ids remembered from earlier updates are appended to the current ones, so
                // goals announced before are not treated as new after the change.
                if (_goalsDoneBefore != null)
                {
                    if (goalsDone == null)
                    {
                        goalsDone = new List<string>();
                    }
                    for (int i = 0; i < _goalsDoneBefore.Count; ++i)
                    {
                        if (!goalsDone.Contains(_goalsDoneBefore[i]))
                        {
                            goalsDone.AddRange(_goalsDoneBefore);
                        }
                    }
                    goalsDone.AddRange(_goalsDoneBefore);
                }
                _goalsDoneBefore = goalsDone;
                
                // Records the faction before the update so the after-hook can tell when the event
                // switched to another faction.
                _current_faction = _model.faction_event.getFaction();
            }
        }

        private void onFactionEventAfter(string command, Dictionary<string, object> message)
        {
            if (!_model.isMessageChangeModel(message))
                return;

            bool isEventActive = _model.isEventAvalible();
            // The faction changed while an event stayed available, which is treated as the old
            // event finishing. Clearing _isEventActiveBefore lets the next branch announce the new
            // event as started. Example: pirate before and another faction after gives a finish
            // for pirate, then a start for the new faction.
            if (_isEventActiveBefore && isEventActive && _current_faction.HasValue && _current_faction.Value != _model.faction_event.getFaction())
            {
                enqueue(NotificationQueueItemData.Type.FactionEventFinish, _current_faction);

                _mailstoneAfterCheck = 0;
                _current_faction = null;
                _isEventActiveBefore = false;
            }

            if (!_isEventActiveBefore && isEventActive)
            {
                // Uses the property, which picks up the newly available faction from the model.
                enqueue(NotificationQueueItemData.Type.FactionEventStart, current_faction);
            }
            else if (_isEventActiveBefore && !isEventActive)
            {
                // Uses the cached field, because the model no longer has an available event to
                // read the faction from.
                enqueue(NotificationQueueItemData.Type.FactionEventFinish, _current_faction);

                _mailstoneAfterCheck = 0;
                _current_faction = null;
            }
            else if (_isEventActiveBefore && isEventActive)
            {
                // Queues one GoalDone notification per met goal id that was not in the earlier
                // snapshot.
                List<string> goalsDone = getGoalsDone(_model.faction_event);
                if (goalsDone != null)
                {
                    for (int i = 0; i < goalsDone.Count; ++i)
                    {
                        if (_goalsDoneBefore == null || !_goalsDoneBefore.Contains(goalsDone[i]))
                        {
                            enqueue(NotificationQueueItemData.Type.FactionEventGoalDone, current_faction);
                        }
                    }
                    _goalsDoneBefore = goalsDone;
                }
                _mailstoneAfterCheck = _model.getMilestoneAfterCheck();
                // One MilestoneDone per milestone crossed since the remembered start. Example:
                // start 1 and after-check 3 queue two notifications (i = 1 and 2).
                for (int i = _mailstoneBeforeWithMemory; i < _mailstoneAfterCheck; ++i)
                {
                    enqueue(NotificationQueueItemData.Type.FactionEventMilestoneDone, current_faction);
                }

                // Once the server moves to a new milestone, the remembered goal ids no longer
                // apply, so they are cleared.
                if (_mailstoneBefore < _model.faction_event.cur_milestone)
                {
                    _goalsDoneBefore = null;
                }
            }

			// The reward badge is rebuilt on every faction message. It is added back when a free
			// reward waits or when the client has reached milestones past the server's; its id is
			// the last reached index, so an after-check of 3 gives "2".
			_guiNotificationAggregator.removeNotifications(NotificationType.FactionEventReward);
			if (isEventActive)
			{
				int milestonAfterCheck = _model.getMilestoneAfterCheck();
				if(_model.faction_event.freeRewardAvalible || _model.faction_event.cur_milestone < milestonAfterCheck)
				{
					_guiNotificationAggregator.notificationsForTypeAdd(NotificationType.FactionEventReward, new List<string>() { (milestonAfterCheck - 1).ToString() });
				}
			}
			
			// Stored last, so the next message's branches compare against this update's
			// availability.
			_isEventActiveBefore = isEventActive;
        }

        /// <summary>
        /// Returns ids of unfinished goals whose counter has reached the goal, or null when tier,
        /// milestones or counters are missing, or cur_milestone is past the list. Each pass of the
        /// loop reads the milestone at cur_milestone, so only that milestone's goals are collected;
        /// the Contains check keeps each id once.
        /// </summary>
        private List<string> getGoalsDone(GOFactionEvent faction_event)
        {
            int cur_milestone = faction_event.cur_milestone;
            if (faction_event == null || faction_event.tier == null || faction_event.tier.milestones == null ||
                faction_event.tier.milestones.Count <= cur_milestone || faction_event.counters == null)
                return null;

            List<string> result = new List<string>();
            for (var i = cur_milestone; i < faction_event.tier.milestones.Count; ++i)
            {
                Dictionary<string, GOFactionMilestoneData> milestone = faction_event.tier.milestones[cur_milestone];
                Dictionary<string, int> counters = faction_event.counters;
                foreach (KeyValuePair<string, GOFactionMilestoneData> item in milestone)
                {
                    string id = item.Key;
                    GOFactionMilestoneData data = item.Value;
                    if (data != null && !data.done)
                    {
                        if (counters.ContainsKey(id) && counters[id] >= data.goal && !result.Contains(id))
                        {
                            result.Add(id);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Nothing is queued without a faction; the notification id is the faction's enum name.
        /// </summary>
        private void enqueue(NotificationQueueItemData.Type type, GOHeroFaction? faction)
        {
            if (faction.HasValue)
            {
                _guiNotificationAggregator.enqueue(new NotificationQueueItemData()
                {
                    type = type,
                    id = faction.Value.ToString(),
                });
            }
        }
    }
}
