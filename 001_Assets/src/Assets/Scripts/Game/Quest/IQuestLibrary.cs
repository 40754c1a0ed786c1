/*
 * Quest template library built on ISimpleLibrary. It offers lookups by name or by Predicate, a
 * containment check, requirements for a GlobalFlags value, and a reset cost.
 */
using System.Collections.Generic;
using System;
using Game.Requirements;

namespace Game.Quest
{
    public interface IQuestLibrary : ISimpleLibrary<QuestTemplate>
    {
        int resetCost { get; }

        QuestTemplate getQuest(string questName);
        List<QuestTemplate> getAllQuests();
        List<QuestTemplate> getQuests(Predicate<QuestTemplate> predicate);
        bool containQuest(string questName);
        List<Requirement> requirements(GlobalFlags lockingFlag);
    }
}
