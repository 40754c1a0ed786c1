/*
 * Tag checks on a quest template that treat a null template as having neither the interface_show
 * nor the achievement tag.
 */
using Common;
using Data.GameObjects;
using Game.Requirements;

namespace Game.Quest
{
	public static class QuestWrapperExtension
	{
		public static bool isVisible(this QuestTemplate template)
		{
			return template != null && template.hasTag(QuestTags.interface_show);
		}
		
		public static bool isAchievement(this QuestTemplate template)
		{
			return template != null && template.hasTag(QuestTags.achievement);
		}
	}
}
