/*
 * Quest node runner: it is initialised with an actions factory, executes nodes by quest, phase and
 * phase state, can complete every node of a quest, and shuts down. onNodeComplete carries two
 * strings.
 */
using System;

namespace Game.Quest {
    public interface IQuestController {
        event Action<string, string> onNodeComplete;
        void init(QuestActionsFactory actionsFactory);
        void shutdown();
        void executeNode(string questId, string phaseId, string phaseState);
        void completeAllQuestNodes(string questId);
    }
}
