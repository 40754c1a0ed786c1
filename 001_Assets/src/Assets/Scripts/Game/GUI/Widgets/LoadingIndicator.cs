/*
 * Empty GUIView subclass; its behaviour comes entirely from GUIView.
 */
using GameGUI;

namespace GameGUI
{
    public class LoadingIndicator : GUIView
    {
    }
}
