/*
 * Two quest action kinds, client at 0 and server at 1.
 */
namespace Game.Quest {
    public enum QuestActionType {
        client,
        server
    }
}
