/*
 * Lists three log filters; ToString returns their lowercase underscore names as written.
 */
namespace GameGUI.Windows.Clan
{
    public enum ClanLogFilter
    {
        clan_stash_log,
        clan_event_log,
        clan_member
    }
}
