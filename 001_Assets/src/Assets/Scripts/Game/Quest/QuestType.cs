/*
 * Quest kinds; daily is lowercase while the others are PascalCase, so case-sensitive name parsing
 * must match that exactly.
 */
namespace Game.Quest {
    public enum QuestType {
        SimpleQuest,
        SimpleAchievement,
        AchievementEpisode,
        AchievementSeries,
        daily
    }
}
