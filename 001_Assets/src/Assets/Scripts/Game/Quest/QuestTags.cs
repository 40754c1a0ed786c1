/*
 * Quest tags named in lowercase with underscores. As enum names they convert to and from matching
 * strings with ToString and Enum.Parse, so renaming a member changes its text.
 */
namespace Game.Quest
{
    public enum QuestTags
    {
        interface_show,    // один раз открывается
        autostart,
        autocomplete,    // скрытый квест, начинается автоматически
        regular,
        refreshable,
        daily,
        story_main,
        story_side,

        achievement,
        burn_reward,
        daily_reward,
        resurrected,
        daily_quests_progress
    }
}
