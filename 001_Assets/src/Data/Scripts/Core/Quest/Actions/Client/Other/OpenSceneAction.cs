/*
 * Switches to a named screen behind a fader. The fader's callback sets the screen, destroys any
 * SplashScreen still present and only then ends the action.
 */
using Core;
using System;
using UnityEngine;
using GameGUI.ScreenManagement;
using GameGUI.Other;

namespace Game.Quest
{
    [ActionData("open_scene", "Open Scene")]
    public class OpenSceneActionData : BaseActionData
    {
        [ActionField("Scene name:")]
        public string sceneName;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("open_scene")]
    public class OpenSceneAction : BaseAction
    {
        private readonly IScreenManager _screenManager;

        public OpenSceneAction(ILog log, IScreenManager screenManager) : base(log)
        {
            _screenManager = screenManager;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            OpenSceneActionData data = actionData as OpenSceneActionData;

            // The last argument is true when the screen manager reports that the scene's
            // environment is not loaded yet. The screen change and actionEnd both wait for the
            // fader callback.
            TheGame.ioc.getClass<IGameEffects>().showFader(false, null, () =>
            {
                _screenManager.setScreen(data.sceneName, string.Empty);

                SplashScreen splashScreen = Platform.SceneUtils.objectOfType<SplashScreen>();
                if (splashScreen != null)
                {
                    splashScreen.Destroy();
                }

                actionEnd();
            }, !_screenManager.checkScreenEnvironmentLoaded(data.sceneName));
        }
    }
}
