/*
 * Declares setData with an object parameter, so an implementer must cast it to use its members.
 */
namespace GameGUI.Windows.Sites
{
    public interface ISiteView
    {
        void setData(object data);
    }
}
