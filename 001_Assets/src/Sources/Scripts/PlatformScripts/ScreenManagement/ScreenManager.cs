/*
 * Navigates between screens using a stack of ScreenInstance objects. Each screen name is looked up
 * in a map built from the settings' scene map and turned into a ScreenInstance. push, replace and
 * set on the stack then start the scene segues made by the injected factory. setScreen can be
 * vetoed through onCheckSceneOpen and sends a one-time statistics event. loadChildScreen loads a
 * child environment into the current screen, and getConditionSceneName and getChildSceneName
 * resolve the environment scene names from the map entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.Settings;
using Game.Quest;
using Game.Stat;
using UnityEngine;

namespace GameGUI.ScreenManagement
{
    public class ScreenManager : IScreenManager
    {
        private const string LogTag = "ScreenManager";
        /// <summary>
        /// Default condition key, used to pick a screen's environment scene.
        /// </summary>
        private const string DefaultDifficultySceneName = "Default";

        private readonly Platform.ISceneLoader _sceneLoader;
        private readonly ILog _log;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly VisualItemStack<ScreenInstance> _stack;
        /// <summary>
        /// Keyed by MappedScene.scene across all groups of the scene map.
        /// </summary>
        private readonly Dictionary<string, MappedScene> _map;

        public ScreenManager(IVisualItemSegueFactory segueFactory, 
                            Platform.ISceneLoader sceneLoader, 
                            ISettings settings, 
                            ILog log,
                            IEventDispatcher eventDispatcher)
        {
            _sceneLoader = sceneLoader;
            _log = log;
            _eventDispatcher = eventDispatcher;
            _stack = new VisualItemStack<ScreenInstance>(segueFactory);
            _map = indexScenes(settings.sceneMap);
        }

        /// <summary>
        /// Checked only by setScreen. When several handlers are attached, only the last handler's
        /// return value decides.
        /// </summary>
        public event Func<string,bool> onCheckSceneOpen;
        
        public ScreenInstanceData currentScreen
        {
            get { return _stack.current; }
        }

        /// <summary>
        /// Unknown screen names are logged inside getScreenInstance and then ignored here, and the
        /// stack is left unchanged.
        /// </summary>
        public void pushScreen(string screenName, string condition = DefaultDifficultySceneName,
            string[] parameters = null)
        {
            ScreenInstance instance = getScreenInstance(screenName, condition);
            if (instance == null)
            {
                return;
            }

            // A null argument keeps the default parameters from the map entry.
            if (parameters != null)
            {
                instance.parameters = parameters;
            }

            _stack.push(instance);
        }
        
        public void replaceScreen(string screenName, string condition = DefaultDifficultySceneName,
            string[] parameters = null)
        {
            ScreenInstance instance = getScreenInstance(screenName, condition);
            if (instance == null)
            {
                return;
            }

            if (parameters != null)
            {
                instance.parameters = parameters;
            }

            _stack.replace(instance);            
        }
        
        public void setScreen(string screenName, string condition = DefaultDifficultySceneName,
            string[] parameters = null)
        {
            if (onCheckSceneOpen != null && !onCheckSceneOpen(screenName))
            {
                _log.LogErrorFormat(LogTag,"Scene {0} load stopped by quest system",screenName);
                _eventDispatcher.executeEvent("try_open_screen",screenName);
                return;
            }
            // The static flag limits the statistics event to the first setScreen that passes the
            // check, even if the screen name then turns out to be unknown.
            if (!InitStatHelper.sceneOpenedSended)
            {
                InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_scene, "scene/pd", screenName);
                InitStatHelper.sceneOpenedSended = true;
            }
            ScreenInstance instance = getScreenInstance(screenName, condition);
            if (instance == null)
            {
                return;
            }

            if (parameters != null)
            {
                instance.parameters = parameters;
            }

            _stack.set(instance);
        }
        
        /// <summary>
        /// Adds a child environment to the current screen without going through the stack.
        /// </summary>
        public void loadChildScreen(string childSceneName, string[] parameters = null)
        {
            _log.LogFormat(LogTag, "loadChildScreen({0})", childSceneName);

            ScreenInstance instance = _stack.current;
            if (instance == null)
            {
                _log.LogError(LogTag, "You should push any screen first! Use pushScreen.");
                return;
            }

            MappedScene mappedScene;
            if (!_map.TryGetValue(instance.logicScene, out mappedScene))
            {
                _log.LogErrorFormat(LogTag, "Can't find settings for scene {0} (loadChildScene)", instance.logicScene);
                return;
            }

            // A child name that cannot be resolved returns with no log.
            string childSceneEnvironment = mappedScene.getChildSceneName(childSceneName, string.Empty);
            if (string.IsNullOrEmpty(childSceneEnvironment))
            {
                return;
            }

            // The child is recorded on the current instance, so the next segue's collectStates
            // counts it among the old scenes.
            instance.childEnvironmentScene = childSceneEnvironment;
            _sceneLoader.loadSceneAdditive(childSceneEnvironment);
            _sceneLoader.waitForScenes(new[] {childSceneEnvironment}, () =>
                                                   {
                                                       _sceneLoader.setActiveScene(childSceneEnvironment);
                                                       SceneParameters.setParameters(parameters);
                                                   });
        }
        
        public void goBack(int times)
        {
            _stack.back(times);
        }

        /// <summary>
        /// Returns true when the name is empty, unknown or has no environment scenes. Otherwise it
        /// asks the loader whether those scenes are loaded.
        /// </summary>
        public bool checkScreenEnvironmentLoaded(string screenName)
        {
            if (string.IsNullOrEmpty(screenName))
            {
                return true;
            }
            // The empty condition usually misses the condition map, so the environment falls back
            // to the first condition entry.
            ScreenInstance scene = getScreenInstance(screenName, string.Empty);
            if (scene == null)
            {
                return true;
            }
            List<string> scenes = new List<string>();
            if (!string.IsNullOrEmpty(scene.environmentScene))
            {
                scenes.Add(scene.environmentScene);
            }

            if (!string.IsNullOrEmpty(scene.childEnvironmentScene))
            {
                scenes.Add(scene.childEnvironmentScene);
            }

            return scenes.Count > 0 ? _sceneLoader.checkScenesLoaded(scenes) : true;
        }

        // Создается словарик  в памяти, по имени сцены в SceneMap возвращается инфа о сцене (environment, child- сцены и пр.)
        private static Dictionary<string, MappedScene> indexScenes(SceneMap source)
        {
            var result = new Dictionary<string, MappedScene>();
            foreach (var item in source.map)
            {
                foreach (var scene in item.Value)
                {
                    result.Add(scene.scene, scene);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for unknown names. Otherwise the logic scene is the entry's logic name, or
        /// the entry's own name if that is null, and the environment comes from the condition map.
        /// </summary>
        private ScreenInstance getScreenInstance(string screenName, string condition)
        {
            MappedScene mappedScene;
            if (!_map.TryGetValue(screenName, out mappedScene))
            {
                _log.LogErrorFormat(LogTag, "Can't find settings for scene {0}", screenName);
                return null;
            }

            string environmentScene = mappedScene.getConditionSceneName(condition);

            var instance = new ScreenInstance
            {
                logicScene = mappedScene.logic ?? mappedScene.scene,
                environmentScene = environmentScene,
                parameters = mappedScene.parameters
            };

            // Merge screens inherit missing environment scenes from the current screen. For
            // example, if the new screen has no conditions and the current one uses "E", the
            // instance keeps "E" and the segue does not unload it.
            if (mappedScene.mergeEnvironment)
            {
                ScreenInstance oldInstance = _stack.current;
                if (oldInstance != null)
                {
                    instance.environmentScene = instance.environmentScene ?? oldInstance.environmentScene;
                    instance.childEnvironmentScene = instance.childEnvironmentScene ?? oldInstance.childEnvironmentScene;
                }
            }

            // sharedScene is never set here and stays null. A repeated null is returned as null,
            // so only repeated non-null names are logged. For example, "L", null, null, null gives
            // no log.
            string duplicateScene = instance.findDuplicateScene();
            if (duplicateScene != null)
            {
                _log.LogErrorFormat(LogTag, "duplicate scene name '{0}', need rename!", duplicateScene);
            }

            return instance;
        }
    }
    
    public static class MappedSceneExtension
    {
        /// <summary>
        /// Looks up the given key in the condition map and falls back to the map's first enumerated
        /// entry. For example, with "Default" and "Hard" entries, "Hard" returns its own scene and
        /// "Nightmare" returns the first entry. Returns null when there are no conditions.
        /// </summary>
        public static string getConditionSceneName(this MappedScene scene, string childSceneName)
        {
            if (scene.condition != null && scene.condition.Count > 0)
            {
                string result;
                if (!scene.condition.TryGetValue(childSceneName, out result))
                {
                    result = scene.condition.First().Value;
                }
                
                return result;
            }
            
            return null;
        }
    
        /// <summary>
        /// Finds the child entry whose scene equals childSceneName, then resolves it using that
        /// same name as the condition key. It returns null when there are no children, no match or
        /// no conditions.
        /// </summary>
        public static string getChildSceneName(this MappedScene scene, string childSceneName, string difficulty)
        {
            if (scene.scenes != null && scene.scenes.Count > 0)
            {
                MappedScene childScene = scene.scenes.Find(x => x.scene == childSceneName);
                if (childScene != null)
                {
                    string name = childScene.getConditionSceneName(childSceneName);
                    if (name != null)
                    {
                        return name;
                    }
                }
            }

            return null;
        }
    }
    
    public static class ScreenInstanceExtension
    {
        /// <summary>
        /// Checks the logic, shared, environment and child names in that order and returns the
        /// first one that repeats, or null if none repeats.
        /// </summary>
        public static string findDuplicateScene(this ScreenInstance screenInstance)
        {
            var hashSet = new HashSet<string>();
            var scenes = new [] { screenInstance.logicScene, screenInstance.sharedScene, screenInstance.environmentScene, screenInstance.childEnvironmentScene };
            foreach (var scene in scenes)
            {
                if (!hashSet.Add(scene))
                {
                    return scene;
                }
            }
            
            return null;
        }
    }
}
