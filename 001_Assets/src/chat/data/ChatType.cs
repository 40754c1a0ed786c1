/*
 * Lists two chat kinds; General is the default value 0.
 */
namespace GameGUI.Windows.Chat
{
    public enum ChatType
    {
        General,
        Request
    }
}
