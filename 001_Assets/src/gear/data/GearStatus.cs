/*
 * Gear states with explicit values 0 to 4. None is 0, so default(GearStatus) is None.
 * IGearModel.gearStatus returns this type.
 */
namespace GameGUI.Windows.Gear
{
    public enum GearStatus
    {
        None = 0,
        CraftableNow = 1,
        Obtained = 2,
        Equipped = 3,
        Locked = 4
    }
}
