/*
 * Stat event types named in lowercase with underscores, with implicit values from session_start at
 * 0 to window_open at 21, so inserting a member renumbers every one after it.
 */
namespace Game.Stat
{
    public enum StatEventType
    {
        session_start,
        session_end,
        real_buy,
        shop_funnel,
        currency_flow,
        hero_flow,
        hero_upgrade,
        stamina_flow,
        battle_data,
        global_quest_changes,
        funnel_data,
        push_notification,
        bundle_load,
        client_performance,
        client_rate_us,
        client_push_window,
        cutscenes,
        player_message,
        client_reconnect,
        client_ui,
        chat_flow,
        window_open
    }
}
