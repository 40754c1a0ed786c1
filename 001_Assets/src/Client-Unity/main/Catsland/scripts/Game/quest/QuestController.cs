/*
 * Runs the client-side actions of quest phases and tracks which of them are live. The game model's
 * quest-execute event calls executeNode, which picks a node's init or exit client action list and
 * starts it. executeAction then creates each action through the factory and starts the next one
 * from the action's end callback, jumping by index when the action data is a condition.
 * nodeComplete reports to the game model, drops the node's record and hard-shuts any actions it
 * still has running. completeAllQuestNodes does the same for a whole quest when a "quest_complete"
 * event arrives. init must run before any node executes, and shutdown undoes it.
 */
using Game.Mission;
using Game.Requirements;

namespace Game.Quest
{
    using System;
    using System.Collections.Generic;
    using Core;
    using Game.Stat;

    public class QuestController : IQuestController
    {
        /// <summary>
        /// These are the phase states executeNode understands; any other value selects no actions,
        /// so a node not yet running completes at once.
        /// </summary>
        public const string InitPhaseState = "init";
        public const string ExitPhaseState = "exit";

        private const string LogTag = "QuestController";

        /// <summary>
        /// executeNode skips any quest whose id contains this text while the skip_tutor global flag
        /// is set.
        /// </summary>
        private const string TutorialQuestName = "quest_tutorial";

        public event Action<string, string> onNodeComplete;

        private ILog _log;
        private IGameModel _gameModel;
        private IQuestLibrary _questLibrary;
        /// <summary>
        /// Live actions, with at most one entry per actionId, because executeAction hard-shuts and
        /// removes an older entry with the same id before adding a new one.
        /// </summary>
        private List<QuestActionMeta> _actions = new List<QuestActionMeta>();
        /// <summary>
        /// Node states that have started and not yet completed, identified by quest, node and
        /// state; used to ignore repeated executeNode calls.
        /// </summary>
        private List<QuestNodeMeta> _nodes = new List<QuestNodeMeta>();
        private IEventDispatcher _dispatcher;
	    private IStat _stat;
        private QuestActionsFactory _actionsFactory;

        public QuestController(ILog log, 
                               IQuestLibrary questLibrary, IGameModel gameModel,
                               IEventDispatcher dispatcher, IStat stat)
        {
            _log = log;
            _questLibrary = questLibrary;
            _gameModel = gameModel;
            _dispatcher = dispatcher;
	        _stat = stat;
        }

        /// <summary>
        /// Must be called before any node executes, because it supplies the factory that
        /// executeAction uses and subscribes to the game model and the dispatcher.
        /// </summary>
        public void init(QuestActionsFactory actionsFactory)
        {
            _actionsFactory = actionsFactory;
            _gameModel.onExecuteQuest += executeNode;
            _dispatcher.addEventListener("quest_complete", questCompleted);
        }

        public void shutdown()
        {
            _gameModel.onExecuteQuest -= executeNode;
            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = _actions.Count - 1; i >= 0; i--)
            {
                _actions[i].action.hardShutdown();
                _actions.RemoveAt(i);
            }
            ShowTalkAction.staticReset();
            _nodes.Clear();
            _dispatcher.removeEventListener("quest_complete", questCompleted);
        }

        public void executeNode(string questId, string nodeId, string phaseState)
        {
            if (_gameModel.getGlobalFlag(GlobalFlags.skip_tutor) && questId.Contains(TutorialQuestName))
            {
                _log.LogFormat(LogTag, "Tutorial quest {0} skipped!", questId);
                return;
            }
            if (!_questLibrary.containQuest(questId))
            {
                _log.LogErrorFormat(LogTag, "Quest {0} not found!", questId);
                return;
            }

            QuestTemplate quest = _questLibrary.getQuest(questId);
            if (!quest.nodes.ContainsKey(nodeId))
            {
                _log.LogErrorFormat(LogTag, "Phase {0} not found!", nodeId);
                return;
            }

            GOQuestPhase questPhase = quest.nodes[nodeId];
            List<GOQuestActionData> actions = new List<GOQuestActionData>();
            // Only the list stored under the client action type is used; other action types in the
            // phase are ignored here.
            if (phaseState == InitPhaseState && questPhase.init != null && questPhase.init.Count > 0)
            {
                if (questPhase.init.ContainsKey(QuestActionType.client.ToString()))
                {
                    actions = questPhase.init[QuestActionType.client.ToString()];
                }
            }
            else if (phaseState == ExitPhaseState && questPhase.exit != null && questPhase.exit.Count > 0)
            {
                if (questPhase.exit.ContainsKey(QuestActionType.client.ToString()))
                {
                    actions = questPhase.exit[QuestActionType.client.ToString()];
                }
            }

            // A node state that has started and not yet completed does not run twice; once
            // nodeComplete removes its record, the same state can run again.
            int existingIndex = _nodes.FindIndex((nodeMeta) =>
            {
                return nodeMeta.questId == questId && nodeMeta.nodeId == nodeId && nodeMeta.stateId == phaseState;
            });
            if (existingIndex >= 0)
            {
                _log.LogFormat(LogTag, "Quest {0}, phase {1}, state {2} already executed!", questId, nodeId, phaseState);
            }
            else
            {
                _log.LogFormat(LogTag, "Start quest {0}, phase {1}, state {2}", questId, nodeId, phaseState);
                if (actions.Count > 0)
                {
                    // A null action number makes executeNextAction start at index 0, and a null
                    // stop index lets the list run to its end.
                    executeNextAction(actions, null, questId, nodeId, null);
                    _nodes.Add(new QuestNodeMeta() { questId = questId, nodeId = nodeId, stateId = phaseState });
                }
                else
                {
                    _log.LogFormat(LogTag, "Actions list is empty. Quest {0} node {1} complete.", questId, nodeId);
                    // With no client actions the node completes at once and is never recorded.
                    nodeComplete(questId, nodeId);
                }
            }
        }

        /// <summary>
        /// Hard-shuts every live action of the quest and forgets all of its node records, without
        /// notifying the game model or onNodeComplete subscribers.
        /// </summary>
        public void completeAllQuestNodes(string questId)
        {
            for (int i = _actions.Count - 1; i >= 0; i--)
            {
                if (_actions[i].questId == questId)
                {
                    _actions[i].action.hardShutdown();
                    _actions.RemoveAt(i);
                }
            }

            for (int i = _nodes.Count - 1; i >= 0; i--)
            {
                if (_nodes[i].questId == questId)
                {
                    _nodes.RemoveAt(i);
                }
            }
        }

        private void executeNextAction(List<GOQuestActionData> actions, int? actionNum, 
            string questId, string nodeId, int? lastActionId)
        {
            // For example, actionNum 2 continues at index 3, and null starts at index 0.
            executeAction(actions, actionNum.HasValue ? actionNum.Value + 1 : 0,
                questId, nodeId, lastActionId);
        }

        private void executeAction(List<GOQuestActionData> actions, int actionNum, 
            string questId, string nodeId, int? lastActionId)
        {
            // lastActionId acts as a stop index: reaching it ends the node just as running past
            // the end of the list does.
            if (actionNum >= actions.Count || (lastActionId.HasValue && lastActionId.Value == actionNum) )
            {
                nodeComplete(questId, nodeId);
                return;
            }

            GOQuestActionData actionData = actions[actionNum];

            // End action
            BaseAction action = _actionsFactory.create(actionData.actionDataName);
            action.onActionEnd += (currentAction, result) =>
            {
                // A condition jumps to its true or false index. On true, the false index becomes
                // the stop index, so the true branch runs until it meets the false branch. Example
                // with [condition(true 1, false 3), A, B, C, D]: true runs A and B, then index 3
                // completes the node; false runs C and D until the list ends, keeping any outer
                // stop index.
                BaseConditionData condition = actionData.actionData as BaseConditionData;
                if (condition == null)
                {
                    executeNextAction(actions, actionNum, 
                        questId, nodeId, lastActionId);
                }
                else
                {
                    executeAction(actions, result.Value ? condition.trueCondition : condition.falseCondition, 
                        questId, nodeId, result.Value ? condition.falseCondition : lastActionId);
                }
            };
            // Send message stat
            action.onSendStat += (actionId) =>
            {
                sendQuestAction(questId, nodeId, actionId);
            };
            // An action may complete any node of the same quest by name, not only the node it runs
            // in.
            action.onNodeComplete += (nodeName) =>
            {
                nodeComplete(questId, nodeName);
            };

            QuestActionMeta actionMeta = new QuestActionMeta();
            actionMeta.actionId = actionData.actionId;
            actionMeta.questId = questId;
            actionMeta.nodeId = nodeId;
            actionMeta.action = action;
            // An older instance with the same actionId, from any quest or node, is hard-shut and
            // dropped first.
            List<QuestActionMeta> sameActions = _actions.FindAll((meta) => { return meta.actionId == actionData.actionId; });
            for (int i = sameActions.Count - 1; i >= 0; --i)
            {
                sameActions[i].action.hardShutdown();
                _actions.Remove(sameActions[i]);
            }
            // The action is registered before Execute so that a node completing synchronously
            // inside Execute can still find and shut it down.
            _actions.Add(actionMeta);
            action.Execute(actionData.actionData);
        }

        private void nodeComplete(string questId, string nodeId)
        {
            _log.LogFormat(LogTag, "Quest node complete. (Quest: {0}, node: {1})", questId, nodeId);
            // There is no existence check here, and node names raised by actions arrive directly,
            // so the quest and node must exist in the library.
            QuestTemplate quest = _questLibrary.getQuest(questId);
            GOQuestPhase phase = quest.nodes[nodeId];
            _gameModel.questNodeComplete(questId, nodeId, phase.blockInput);

            // Matches on quest and node only, ignoring the phase state, and removes just the first
            // matching record.
            int nodeIndex = _nodes.FindIndex((nodeMeta) =>
            {
                return nodeMeta.questId == questId && nodeMeta.nodeId == nodeId;
            });
            if (nodeIndex >= 0)
            {
                _nodes.RemoveAt(nodeIndex);
            }

            List<QuestActionMeta> actions = _actions.FindAll((actionQuest) =>
            {
                return actionQuest.questId == questId && actionQuest.nodeId == nodeId;
            });
            // Actions still running in the completed node, such as waiting triggers, are hard-shut
            // so they cannot fire later.
            if (actions.Count > 0)
            {
                _log.LogFormat(LogTag, "shutting down '{0}' actions due to parent node completion", actions.Count);
                foreach (var action in actions)
                {
                    action.action.hardShutdown();
                    _actions.Remove(action);
                }
            }

            if (onNodeComplete != null)
            {
                onNodeComplete(questId, nodeId);
            }
        }

        private void questCompleted(object data)
        {
            // The dispatcher payload is expected to be the quest id string; a payload of any other
            // type, or an empty id, is ignored.
            string questId = data as string;
            if (string.IsNullOrEmpty(questId))
            {
                return;
            }
            completeAllQuestNodes(questId);
        }

	    private void sendQuestAction(string questId, string nodeId, string actionId)
	    {
			// Reports an action event to stats, tagged with the quest type from the library and
			// with the quest, node and action ids.
			StatEvent statEvent = new StatEvent(StatEventType.global_quest_changes, new List<EventField>());
			statEvent.customFields.Add(new EventField("quest_type", EventFieldType.td16, _questLibrary.getQuest(questId).getQuestType()));
			statEvent.customFields.Add(new EventField("quest_status", EventFieldType.td16, "action_event"));
			statEvent.customFields.Add(new EventField("quest_id", EventFieldType.pd32, questId));
			statEvent.customFields.Add(new EventField("node_id", EventFieldType.td32, nodeId));
			statEvent.customFields.Add(new EventField("quest_action_id", EventFieldType.td32, actionId));

			_stat.sendEvent(statEvent, StatFieldsName.FieldGroups.global);
	    }

		private class QuestNodeMeta
		{
			public string questId;
			public string nodeId;
			public string stateId;
		}

        /// <summary>
        /// Links a live action to its quest and node so that completion and shutdown can find it.
        /// </summary>
        private class QuestActionMeta
        {
            public string actionId;
            public string questId;
            public string nodeId;
            public BaseAction action;
        }
    }
}
