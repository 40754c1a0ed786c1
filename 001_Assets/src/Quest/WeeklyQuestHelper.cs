/*
 * Derives the weekly quest rotation from the quest library and player state. Weekly quests are
 * those whose id starts with "weekly" and doesn't end in "monitor". They are ordered by their
 * first start weekday with Monday first, and each maps to a faction by a case-insensitive name
 * match in its id. The current faction is the one in an active weekly quest, else the latest
 * completed one in that order.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data.GameObjects;

namespace Game.Quest
{
	public static class WeeklyQuestHelper
	{
		/// <summary>
		/// Monday-first order, unlike DayOfWeek's own numbering where Sunday is 0; the strings must
		/// match start entries exactly.
		/// </summary>
		private static string[] getOrderedWeekDays()
		{
			return new string[]
				{
					((DayOfWeek)DayOfWeek.Monday).ToString(),
					((DayOfWeek)DayOfWeek.Tuesday).ToString(),
					((DayOfWeek)DayOfWeek.Wednesday).ToString(),
					((DayOfWeek)DayOfWeek.Thursday).ToString(),
					((DayOfWeek)DayOfWeek.Friday).ToString(),
					((DayOfWeek)DayOfWeek.Saturday).ToString(),
					((DayOfWeek)DayOfWeek.Sunday).ToString()
				};
		}
		
		public static QuestTemplate getAnyWeeklyQuest()
		{
			var lib = TheGame.ioc.getClass<IQuestLibrary>(false);
			foreach (string id in lib.keys)
			{
				var template = lib.itemById(id);
				if (isWeeklyDay(template))
				{
					return template;
				}
			}
			return null;
		}
		
		public static List<GOHeroFactionWithRandom> getOrderedWeeklyFactions()
		{
			var lib = TheGame.ioc.getClass<IQuestLibrary>(false);
			var weekdays = getOrderedWeekDays();
			var factions = Enum.GetNames(typeof(GOHeroFactionWithRandom));
			var weeklyQuests = lib.getQuests(isWeeklyDay);
			// Needs at least one start entry per weekly quest. A weekday not in the list has index
			// -1 and sorts first.
			weeklyQuests.Sort((quest1, quest2) =>
			{
				return Array.IndexOf(weekdays, quest1.start[0]).CompareTo(Array.IndexOf(weekdays, quest2.start[0]));
			});
			var factionsOrdered = weeklyQuests.ConvertAll((quest) => getFactionNameFromQuest(quest.id, factions));
			return factionsOrdered;
		}

		public static GOHeroFactionWithRandom? getCurrentWeeklyFaction()
		{
			bool finished;
			return getCurrentWeeklyFaction(getOrderedWeeklyFactions(), out finished);
		}
		
		public static GOHeroFactionWithRandom? getCurrentWeeklyFaction(List<GOHeroFactionWithRandom> weeklyFactionsOrdered, out bool finished)
		{
			var playerState = TheGame.ioc.getClass<IPlayerState>(false);
			var enums = Enum.GetNames(typeof(GOHeroFactionWithRandom));
			foreach (var currentQuest in playerState.state.quests.current)
			{
				if (isWeeklyDay(currentQuest.Key))
				{
					finished = false;
					return getFactionNameFromQuest(currentQuest.Key, enums);
				}
			}
			var completedQuests = playerState.state.quests.completed.Keys;
			// Scans from the end so the latest finished day wins; the id match here is
			// case-sensitive against the enum name.
			for (var i = weeklyFactionsOrdered.Count - 1; i >= 0; --i)
			{
				var weeklyFaction = weeklyFactionsOrdered[i];
				if (Utils.has(completedQuests, (id) =>
					         (id.Contains(weeklyFaction.ToString()) && isWeeklyDay(id))))
				{
					finished = true;
					return weeklyFaction;
				}
			}
			finished = false;
			return null;
		}
		
		/// <summary>
		/// Takes the first enum name, in Enum.GetNames order, found anywhere in the lowercased
		/// quest name, and throws if none is found.
		/// </summary>
		private static GOHeroFactionWithRandom getFactionNameFromQuest(string questName, string[] factions)
		{
			var search = string.Empty;
			for (var i = 0; i < factions.Length; i++)
			{
				if (questName.ToLower().Contains(factions[i].ToLower()))
				{
					search = factions[i];
					break;
				}
			}
			GOHeroFactionWithRandom faction;
			
			if (string.IsNullOrEmpty(search) || !Utils.tryParseEnum(search, out faction))
			{
				throw new Exception(string.Format("couldn't parse faction '{0}' in quest '{1}'", search, questName));
			}
			
			return faction;
		}
		
		private static bool isWeeklyDay(QuestTemplate quest)
		{
			return isWeeklyDay(quest.id);
		}
		
		public static bool isWeeklyDay(string id)
		{
			return id.StartsWith("weekly") && !id.EndsWith("monitor");
		}
		
		/// <summary>
		/// Locked entries open the presenter; any other state opens the mediator with fresh battle
		/// flow parameters.
		/// </summary>
		public static void showWeekly(Game.MapObjects.Data.MapObjectWeekly data)
		{
			if(data.state == Game.MapObjects.Data.MapObjectWeekly.State.Locked)
			{
				var presenter = IoCHelper.instantiate<GameGUI.Windows.WeeklyPresenter>();
				presenter.init(data);
			}
			else
			{
				IoCUtility.instantiateWithDependencies<GUIWeeklyMediator>(TheGame.ioc, data, new Battle.BattleFlowParameters());
			}
		}
	}
}
