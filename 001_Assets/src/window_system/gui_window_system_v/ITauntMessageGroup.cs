/*
 * Declares MessageSource and a group that adds and removes TauntMessenger instances and updates
 * for a single source: Building, Tournament or PvPShip.
 */
namespace GameGUI.TauntMessage
{
    public enum MessageSource
    {
        Building,
        Tournament,
        PvPShip
    }

    public interface ITauntMessagerGroup
    {
        void add(TauntMessenger messenger);
        void remove(TauntMessenger messenger);
        void update(MessageSource type);
    }
}
