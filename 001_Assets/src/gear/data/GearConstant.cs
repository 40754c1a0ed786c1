/*
 * NoSlot holds -1, the default slot value of IGearModel.wrapGear.
 */
using Data.GameObjects;

namespace GameGUI.Windows.Gear
{
    public static class GearConstant
    {
        public const int NoSlot = -1;
    }
}
