/*
 * Blocks and unblocks named region scenes for the screen manager's scene-open check. Each run
 * subscribes this instance's checkSceneOpen to onCheckSceneOpen, then adds or removes the scene
 * name in one static list shared by every instance. A scene stays blocked until some run unblocks
 * it or a hard shutdown removes it, and the check answers false for any name in the list.
 */
using System.Collections.Generic;
using GameGUI.ScreenManagement;

namespace Game.Quest
{
    [ActionData("scene_open_block", "Other/Scene Open Block")]
    public class SceneOpenBlockerActionData : BaseActionData
    {
        /// <summary>
        /// The member names double as scene keys through ToString, so sc_region_4 is stored and
        /// compared as the string "sc_region_4".
        /// </summary>
        public enum SceneName
        {
            sc_region_1,
            sc_region_3,
            sc_region_4,
            sc_region_5,
            sc_region_6,
            sc_region_7,
            sc_region_8
        }
        
        [ActionField("Scene name:", 0, 75)] public SceneName sceneName;
        [ActionField("Is blocked:", 1, 75)] public bool isBlocked;

        public override QuestActionType actionType { get { return QuestActionType.client; } }

        public override bool isActionAutoEnd { get { return false; } }
    }

    [Action("scene_open_block")]
    public class SceneOpenBlockerAction : BaseAction<SceneOpenBlockerActionData>
    {
        public SceneOpenBlockerAction(ILog log) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            IScreenManager screenManager = TheGame.ioc.getClass<IScreenManager>();
                
            // Removing before adding keeps a single subscription per instance when the same action
            // runs again.
            screenManager.onCheckSceneOpen -= checkSceneOpen;
            screenManager.onCheckSceneOpen += checkSceneOpen;
            
            if (data.isBlocked)
            {
                // The guard keeps the list free of duplicates, so one Remove fully unblocks a
                // scene.
                if (!blockedScenes.Contains(data.sceneName.ToString()))
                {
                    blockedScenes.Add(data.sceneName.ToString());
                }
            }
            else
            {
                blockedScenes.Remove(data.sceneName.ToString());
            }

            actionEnd();
        }


        protected override void shutdownActions(bool isHardShutdown = false)
        {
            base.shutdownActions(isHardShutdown);

            if (isHardShutdown)
            {
                // A hard shutdown unblocks this action's scene whether this run blocked it or
                // unblocked it.
                blockedScenes.Remove(data.sceneName.ToString());
            }
        }


        private static List<string> blockedScenes = new List<string>(); 
        
        private bool checkSceneOpen(string sceneName)
        {
            return !blockedScenes.Contains(sceneName);
        }
    }
}
