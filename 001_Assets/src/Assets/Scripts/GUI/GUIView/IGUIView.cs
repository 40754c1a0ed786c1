/*
 * Base contract shared by GUI screens and dialogs. It has lifecycle events, state flags,
 * visibility calls, back-button handling and a GetComponent lookup shaped like Unity's.
 */
using System;

namespace GameGUI {
    public interface IGUIView {
        event Action<IGUIView> onReady;
        event Action<IGUIView> onReadyOnce;
        event Action<IGUIView> onClosed;

        string name { get; set; }
        bool isReady { get; }
        bool isShowed { get; }
        bool isActive { get; }

        void show();
        void hide();
        void close();

        T GetComponent<T>();

        void onBackButton();
    }
}
