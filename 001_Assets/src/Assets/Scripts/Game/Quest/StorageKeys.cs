/*
 * Storage keys as enum names: seven weekly_beated_ keys plus currentMission, each of which gives
 * its key text through ToString.
 */
namespace Game.Quest
{
    public enum StorageKeys
    {
        weekly_beated_pirate,
        weekly_beated_native,
        weekly_beated_eng,
        weekly_beated_spanish,
        weekly_beated_skeleton,
        weekly_beated_neutral,
        weekly_beated_random,

        currentMission
    }
}
