/*
 * Screen contract built on IGUIView. It adds open, close and destroy events that pass the concrete
 * GUIScreen, plus the screen's UIMode flags.
 */
using System;
using Game;

namespace GameGUI {
    public interface IGUIScreen : IGUIView {

        event Action<GUIScreen> onOpen;
        event Action<GUIScreen> onClose;
        event Action<GUIScreen> onDestroy;

        UIMode uiMode { get; }

        bool isProfileButtonAvalible { get; }
    }
}
