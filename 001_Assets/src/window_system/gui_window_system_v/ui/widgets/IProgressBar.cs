/*
 * Declares a progress bar with two read-write float values.
 */
namespace GameGUI.Widgets
{
    public interface ISimpleProgressBar
    {
        float firstValue { set; get; }

        float secondValue { set; get; }
    }
}
