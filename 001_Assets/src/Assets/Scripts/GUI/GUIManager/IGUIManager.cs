using System;
using System.Collections.Generic;
using Game;

namespace GameGUI
{
    /// <summary>
    /// Screens and windows are tracked in separate stacks, each with its own size property.
    /// </summary>
    public interface IGUIManager
    {
        /// <summary>Retrieves the current window object</summary>
        /// <value>The current window object</value>
        IGUIDialog currentWindow { get; }

        /// <summary>Retrieves the current screen object</summary>
        /// <value>The current screen object</value>
        IGUIScreen currentScreen { get; }

        /// <summary>Retrieves the current screen stack</summary>
        /// <value>The current screen stack</value>
        List<string> screenNamesStack { get; }

        /// <summary>Retrieves the size of the screen stack</summary>
        /// <value>The size of the screen stack</value>
        int screenStackSize { get; }

        /// <summary>Retrieves the size of the window stack</summary>
        /// <value>The size of the window stack</value>
        int currentWindowStackSize { get; }

        /// <summary>Gets or sets the block window queue.</summary>
        /// <value>The block window queue.</value>
        bool blockWindowQueue { get; set; }

        /// Событие, возникающее перед открытием экрана (до закрытия старого экрана)
        event Action onBeforeScreenOpening;
        /// Событие, возникающее после открытия экрана
        event Action onAfterScreenOpened;

        /// <summary>
        /// Constrained to classes implementing IGUIDialog; getAllWindows has the same constraint.
        /// </summary>
        T loadWindow<T>() where T : class, IGUIDialog;

        /// <summary>
        /// Takes an action, not a dialog; whatever it opens is created only when that action is
        /// invoked.
        /// </summary>
        void enqueueDialog(Action openAction);
        /// <summary>
        /// T can't be inferred from a string, so a call passing only a screen name binds to the
        /// non-generic overload below. Here the second optional parameter is a callback typed to T.
        /// </summary>
        void openScreen<T>(string condition = "", Action<T> onCreated = null) where T : class, IGUIScreen;
        /// <summary>
        /// ignoreWaitForScreenChanged exists only on this overload.
        /// </summary>
        void openScreen(string screenName, string condition = "",
            bool ignoreWaitForScreenChanged = false
        );
        void openPreviousScreen();
        void openPreviousScreen(string[] skipScreens);
        void registerScreen(IGUIScreen screen);
        void reset();
        void clearScreenStack();
        bool isGameOnPause();

        List<T> getAllWindows<T>() where T : class, IGUIDialog;
    }
}
