/*
 * Pairs a quest template with the player's progress on it, which may be null, and derives status
 * and a cached classification from the two.
 */
using System;
using Common;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Requirements;

namespace Game.Quest
{
	public class QuestWrapper
	{
		public const string SeriesEpisodeRegex = @"_(\d+)$";
		
		public bool transportAvailable;
		public QuestTemplate template;
		public GOPlayerQuest quest;
		private QuestType? _questType;
		
		public QuestWrapper(GOPlayerQuest quest, QuestTemplate template)
		{
			this.template = template;
			this.quest = quest;
		}
		
		public virtual bool isFinished
		{
			get {return quest != null && quest.status == QuestStatus.finished;}
		}
		
		/// <summary>
		/// A wrapper with no player quest counts as complete, so completed entries and unstarted
		/// achievements built with null read as complete.
		/// </summary>
		public virtual bool isComplete
		{
			get {return quest == null || quest.status == QuestStatus.completed;}
		}
		
		protected virtual string searchNode(Func<GOPlayerQuestNode, bool> predicate)
		{
			return quest.nodes.find((pair) => predicate(pair.Value)).Key;
		}
		
		/// <summary>
		/// Computed once and cached in _questType, and the first read also sets episode. For
		/// example, an achievement with series set and an id ending in "_3" gives episode 3 and
		/// AchievementEpisode; without a trailing number it is SimpleAchievement.
		/// </summary>
		public virtual QuestType type
		{
			get
			{
				if (_questType.HasValue) return _questType.Value;
				
				if (!template.isAchievement())
				{
					_questType = QuestType.SimpleQuest;
					return _questType.Value;
				}
				
				var isSeries = !string.IsNullOrEmpty(template.series);
				var match = isSeries
					? System.Text.RegularExpressions.Regex.Match(template.id, SeriesEpisodeRegex)
					: null;
				if (isSeries && match.Success)
				{
					episode = int.Parse(match.Groups[1].Value);
					_questType = QuestType.AchievementEpisode;
				}
				else
				{
					_questType = QuestType.SimpleAchievement;
				}
				return _questType.Value;
			}
		}
		
		public bool isHardMode
		{
			get
			{
				if (template.isAchievement())
				{
					return template.id.Contains("hardmode");
				}

				return false;
			}
		}

		public int? episode
		{
			get;
			private set ;
		}
	}
}
