/*
 * SortingPriority values rise from AlwaysBottom at 0 to AlwaysTop at 6, so they compare by
 * declaration order.
 */
namespace GameGUI.Sorting
{
    public enum SortingPriority { AlwaysBottom, Lowest, Low, Normal, High, Highest, AlwaysTop }

    public interface IPrioritizedSorting
    {
        SortingPriority sorting { get; }
    }
}
