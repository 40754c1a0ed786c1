/*
 * Screen navigation contract. Push, replace and set take a screen name, an optional condition and
 * parameters; child screens load by scene name, and goBack steps back a given number of times.
 * onCheckSceneOpen is a Func event, so when several handlers are attached only the last one's bool
 * is returned.
 */
using System;

namespace GameGUI.ScreenManagement {
    public interface IScreenManager {
        event Func<string, bool> onCheckSceneOpen;

        ScreenInstanceData currentScreen { get; }

        void pushScreen(string screenName, string condition = "", string[] parameters = null);
        void replaceScreen(string screenName, string condition = "", string[] parameters = null);
        void setScreen(string screenName, string condition = "", string[] parameters = null);
        void loadChildScreen(string childSceneName, string[] parameters = null);
        void goBack(int times);
        bool checkScreenEnvironmentLoaded(string screenName);
    }
}
