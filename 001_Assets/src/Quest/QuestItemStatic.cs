using System;
using Data.GameObjects;
using Game.Quest;
using Game.Requirements;

namespace GameGUI.Windows.Quests
{
	// Общее для строк квестов: прогресс счётчика квеста
	public static class QuestItemStatic
	{
		// Значение счётчика игрока для первой цели-счётчика квеста; counterMax - её целевое значение (0, если такой цели нет)
		public static int getPlayerCounter(GOPlayer state, QuestWrapper quest, out int counterMax)
		{
			counterMax = 0;
			foreach (var node in quest.template.nodes.Values)
			{
				var goal = node.goals.Find(requirement => requirement.entity == Requirement.Entity.counter);
				if (goal == null || goal.items == null || goal.items.Count == 0)
					continue;

				counterMax = goal.value;
				float value;
				state.counters.TryGetValue(goal.items[0], out value);
				return Math.Min((int)value, counterMax);
			}
			return 0;
		}
	}
}
