/*
 * Lists four gear modes; inventory is the default value 0.
 */
namespace GameGUI.Windows.Gear
{
    public enum GearMode
    {
        inventory,
        item,
        craft,
        recipe
    }
}
