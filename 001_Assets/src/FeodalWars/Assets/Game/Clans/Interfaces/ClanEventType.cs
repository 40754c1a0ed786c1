/*
 * Kinds of clan event; unknown is first, so it is 0, the enum's default.
 */
namespace Game.Clan.Event {
    public enum ClanEventType {
        unknown,
        quest,
        boss
    }
}
