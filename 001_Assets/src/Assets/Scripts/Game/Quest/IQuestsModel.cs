/*
 * Quest model exposing wrapped quests, achievements and a progress quest, with onQuestsChanged and
 * a daily reset. onClaim is a read-only delegate taking a string plus success and error callbacks,
 * so callers invoke it rather than subscribe to it.
 */
using System.Collections.Generic;
using System;
using Game.Auxiliary;

namespace Game.Quest {
    public interface IQuestsModel : IServerModel, IDisposable {
        event Action onQuestsChanged;

        Action<string, Action<RecompenseHelper>,
                Action<string>> onClaim { get; }

        bool isMayQuestReset { get; }

        QuestWrapper progressQuest { get; }
        List<QuestWrapper> quests { get; }
        List<QuestWrapper> achievements { get; }

        QuestWrapper wrapQuest(string questId);

        void dailyQuestsReset();
    }
}
