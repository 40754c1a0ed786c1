/*
 * Performs screen transitions by loading and unloading Unity scenes. The factory holds the shared
 * services and creates a SceneManagerSegue for each pair of screens. segue and jump both run a
 * coroutine on the home thread helper. The coroutine unloads the old logic scene and compares the
 * old and new scene sets. It then unloads the removed scenes, clears light probes when the
 * environment changes, loads the added scenes additively and sets the active scene once they are
 * ready. Only segue fires the before-replace and loaded events, sets scene parameters, unloads
 * unused assets and reports completion through the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using UnityEngine;

namespace GameGUI.ScreenManagement
{
    public class SceneManagerSegueFactory : IVisualItemSegueFactory
    {
        private readonly ILog _log;
        private readonly Platform.IPlatformStuff _platform;
        private readonly Platform.ISceneLoader _sceneLoader;
        private readonly IEventDispatcher _eventDispatcher;

        public SceneManagerSegueFactory(
            Platform.ISceneLoader sceneLoader,
            ILog log,
            Platform.IPlatformStuff platform,
            IEventDispatcher eventDispatcher)
        {
            _sceneLoader = sceneLoader;
            _log = log;
            _platform = platform;
            _eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// Each call returns a new segue that shares this factory's loader, log, platform and
        /// dispatcher.
        /// </summary>
        public IVisualItemSegue createSegue(IVisualItem first, IVisualItem second, bool reverse = false)
        {
            return new SceneManagerSegue(_sceneLoader, _log, _platform, _eventDispatcher, first, second, reverse);
        }
    }

    public class SceneManagerSegue : CommonSegue<ScreenInstance>
    {
        private const string LogTag = "SceneManagerSegue";

        private readonly ILog _log;
        private readonly Platform.ISceneLoader _sceneLoader;
        private readonly Platform.IPlatformStuff _platformStuff;
        private readonly IEventDispatcher _eventDispatcher;

        private LazyInjection<IHomeThreadHelper> _homeThreadHelper = new LazyInjection<IHomeThreadHelper>();

        public SceneManagerSegue(
            Platform.ISceneLoader sceneLoader,
            ILog log,
            Platform.IPlatformStuff platform,
            IEventDispatcher eventDispatcher,
            IVisualItem first,
            IVisualItem second,
            bool reverse)
            : base(first, second, reverse)
        {
            _sceneLoader = sceneLoader;
            _log = log;
            _platformStuff = platform;
            _eventDispatcher = eventDispatcher;
        }

        public override void segue(Action onDone)
        {
            _homeThreadHelper.instance.executeCoroutine(seagueCoroutine(onDone));
        }

        private IEnumerator seagueCoroutine(Action onDone)
        {
            // Listeners get the old logic scene before anything is unloaded.
            _log.LogFormat(LogTag, "Segue screen from {0} to {1}", _first.logicScene, _second.logicScene);

            _log.Log(LogLevels.Debug, LogTag,"eventDispatcher");
            _eventDispatcher.executeEventImmediately("SceneMapper.OnBeforeReplacingScene",_first.logicScene);

            _log.Log(LogLevels.Debug, LogTag,"unload");
            // The old logic scene is unloaded on its own first and is left out of oldState, so the
            // comparison below never sees it.
            _sceneLoader.unloadScene(_first.logicScene);
            while (!_sceneLoader.isAllWaitingScenesUnloaded)
            {
                yield return null;
            }

            _log.Log(LogLevels.Debug, LogTag,"collect states");
            string[] newState, oldState;
            collectStates(out newState, out oldState);

            _log.Log(LogLevels.Debug, LogTag,"get active scene");
            string activeScene;
            // The active scene is chosen in this order: environment scene, then child environment
            // scene, then logic scene. For example, with an empty environment and child "X", "X"
            // becomes active.
            if (!string.IsNullOrEmpty(_second.environmentScene))
            {
                activeScene = _second.environmentScene;
            }
            else if (!string.IsNullOrEmpty(_second.childEnvironmentScene))
            {
                activeScene = _second.childEnvironmentScene;
            }
            else
            {
                activeScene = _second.logicScene;
            }

            _log.Log(LogLevels.Debug, LogTag,"actions");
            StateTransition.Actions<string> actions = StateTransition.transit(oldState, newState);

            _log.Log(LogTag,"unload scenes");
            foreach (string scene in actions.remove)
            {
                _log.LogFormat(LogLevels.Debug, LogTag, "unload scene {0}", scene);
                _sceneLoader.unloadScene(scene);
            }
            // All removals must finish before the light-probe reset and the additive loads start.
            while (!_sceneLoader.isAllWaitingScenesUnloaded)
            {
                yield return null;
            }
            
            _log.Log(LogLevels.Debug, LogTag,"clean light probes");
            //NOTE: эмбиент берется только для первого лайтпробса, при загрузке арены загражнения падает по наследнику
            if (_first.environmentScene != _second.environmentScene)
            {
                _sceneLoader.cleanLightProbes();
            }

            foreach (string scene in actions.add)
            {
                _sceneLoader.loadSceneAdditive(scene);
            }

            _log.Log(LogLevels.Debug, LogTag, "wait for scenes");

            // The active scene, the ScenesLoaded event and SceneParameters are all set inside the
            // callback, after every added scene has loaded.
            _sceneLoader.waitForScenes(actions.add, () =>
            {
                _sceneLoader.setActiveScene(activeScene);
                _eventDispatcher.executeEvent("SceneMapper.ScenesLoaded", _second.logicScene);

                SceneParameters.setParameters(_second.parameters);
            });

            _log.Log(LogTag,"unload assets");
            _platformStuff.unloadUnusedAssets(true);

            // This runs right after waitForScenes is called, not inside its callback.
            base.segue(onDone);
        }

        public override void jump()
        {
            _homeThreadHelper.instance.executeCoroutine(jumpCoroutine());
        }

        /// <summary>
        /// Same scene work as the segue coroutine but with no events, no parameters, no asset
        /// unload and no completion callback. Light probes are cleared here before the removed
        /// scenes unload.
        /// </summary>
        private IEnumerator jumpCoroutine()
        {
            _log.LogFormat(LogTag, "Jump screen from {0} to {1}", _first.logicScene, _second.logicScene);

            _sceneLoader.unloadScene(_first.logicScene);
            while (!_sceneLoader.isAllWaitingScenesUnloaded)
            {
                yield return null;
            }

            string[] newState, oldState;
            collectStates(out newState, out oldState);

            //NOTE: эмбиент берется только для первого лайтпробса, при загрузке арены загражнения падает по наследнику
            if (_first.environmentScene != _second.environmentScene)
            {
                _sceneLoader.cleanLightProbes();
            }

            StateTransition.Actions<string> actions = StateTransition.transit(oldState, newState);

            foreach (string scene in actions.remove)
            {
                _sceneLoader.unloadScene(scene);
            }

            while (!_sceneLoader.isAllWaitingScenesUnloaded)
            {
                yield return null;
            }

            string activeScene = !string.IsNullOrEmpty(_second.environmentScene) ? _second.environmentScene
                : !string.IsNullOrEmpty(_second.childEnvironmentScene) ? _second.childEnvironmentScene
                : _second.logicScene;

            foreach (string scene in actions.add)
            {
                _sceneLoader.loadSceneAdditive(scene);
            }

            _sceneLoader.waitForScenes(actions.add, () =>
            {
                _sceneLoader.setActiveScene(activeScene);
            });
        }

        /// <summary>
        /// newState lists the target's shared, environment, child and logic scenes. oldState lists
        /// only the source's shared, environment and child scenes, because its logic scene was
        /// unloaded earlier.
        /// </summary>
        private void collectStates(out string[] newState, out string[] oldState)
        {
            newState = new[]
            {
                _second.sharedScene,
                _second.environmentScene,
                _second.childEnvironmentScene,
                _second.logicScene
            };
            oldState = new[]
            {
                _first.sharedScene,
                _first.environmentScene,
                _first.childEnvironmentScene
            };
        }
    }
}
