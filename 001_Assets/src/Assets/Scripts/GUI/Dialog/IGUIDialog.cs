using System;
using Game;
using GameGUI.Animations;

namespace GameGUI {
    public interface IGUIDialog : IGUIView {
        // Методы ниже нужны хелпу, чтобы настроить выполнение дейсвий, которым требуется рефлексия/создание диалога.
        // Выполняются из Game.GUIManager
        Action<GUIDialog> onShow { get; set; }
        /// <summary>
        /// onShow, this and onHide are settable delegates, not events: assigning one replaces the
        /// previous handler. They receive the concrete GUIDialog.
        /// </summary>
        Action<GUIDialog> onShown { get; set; }
        Action<GUIDialog> onHide { get; set; }

        /// <summary>
        /// Unlike the delegates above, this event passes the interface.
        /// </summary>
        event Action<IGUIDialog> onClosing;

        event Action onOk;
        event Action onCancel;

        BlurSettings blurSettings { get; }
        UIMode uiMode { get; }

        bool isModal { get; set; }
        bool isCleanup { get; }
        SafeTimeCounter safeTimer { get; }

        void show(bool isModal);
        void close(bool force, bool withAnimation = true);
    }
}
