/*
 * Registers SceneLoader as the ISceneLoader service and implements it over Unity's SceneManager.
 * The constructor subscribes to the scene loaded and unloaded events. waitForScenes queues
 * callbacks that fire once every named scene is open, checked at once and again on each load
 * event. unloadScene tracks names until their unload event arrives, which is what
 * isAllWaitingScenesUnloaded reports on. setActiveScene runs as a coroutine on the home-thread
 * helper, one frame late by default.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Core;

namespace Platform
{
	public class ISceneLoaderServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISceneLoader, SceneLoader>();
		}
	}

	public class SceneLoader : ISceneLoader
	{
		private const string LogTag = "SceneLoader";

		private readonly ILog _log;
		private IHomeThreadHelper _homeThreadHelper;
		private List<SceneLoadedContex> _waitingLoadedList = new List<SceneLoadedContex>();
		private List<string> _waitingUnloadedScenes = new List<string>();

		public bool isAllWaitingScenesUnloaded
		{
			get
			{
				return _waitingUnloadedScenes.Count == 0;
			}
		}

		public SceneLoader(ILog log, IHomeThreadHelper homeThreadHelper)
		{
			_log = log;
			_homeThreadHelper = homeThreadHelper;
			SceneManager.sceneLoaded += sceneLoaded;
			SceneManager.sceneUnloaded += sceneUnloaded;
		}

		public void cleanLightProbes()
		{
			LightmapSettings.lightProbes = null;
		}

		public void loadSceneAdditive(string sceneName)
		{
			SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		public void unloadScene(string sceneName)
		{
			// A repeat request for a scene still unloading is ignored. A scene that isn't valid is
			// only logged and not tracked, so it never holds isAllWaitingScenesUnloaded at false.
			if (!_waitingUnloadedScenes.Contains(sceneName))
			{
				if (SceneManager.GetSceneByName(sceneName).IsValid())
				{
					_waitingUnloadedScenes.Add(sceneName);
					SceneManager.UnloadSceneAsync(sceneName);
				}
				else
				{
					_log.LogFormat(LogTag, "Couldn't unload scene {0}. Scene is invalid!", sceneName);
				}
			}
		}

		public IList<string> getAllScenes()
		{
			// Names of all open scenes, in SceneManager's order.
			int count = SceneManager.sceneCount;
			string[] result = new string[count];
			for (int i = 0; i < count; i++)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				result[i] = scene.name;
			}

			return result;
		}

		public void setActiveScene(string sceneName, bool onNextUpdate = true)
		{
			_homeThreadHelper.executeCoroutine(setActiveSceneCoroutine(sceneName, onNextUpdate));
		}

		IEnumerator setActiveSceneCoroutine(string sceneName, bool onNextUpdate)
		{
			if (onNextUpdate)
			{
				// Waiting one frame lets a scene loaded this frame with LoadScene finish loading,
				// since SetActiveScene needs a loaded scene.
				yield return null;
			}

			Scene activeScene = SceneManager.GetSceneByName(sceneName);
			SceneManager.SetActiveScene(activeScene);
		}

		public void waitForScenes(IList<string> sceneNames, System.Action onDone)
		{
			// An empty list calls onDone at once, on the caller's stack.
			if (sceneNames.Count == 0)
			{
				onDone();
				return;
			}

			_waitingLoadedList.Add(new SceneLoadedContex() { sceneNames = sceneNames, onReady = onDone });
			// Checks at once, so scenes that are already open complete the wait without a load
			// event.
			processSceneLoaded();
		}

		public bool checkScenesLoaded(IList<string> sceneNames)
		{
			return checkSceneLoaded(getAllScenes(), sceneNames);
		}

		void sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			if (_waitingLoadedList == null || _waitingLoadedList.Count == 0)
			{
				return;
			}

			processSceneLoaded();
		}

		void sceneUnloaded(Scene unloadedScenes)
		{
			// Matches by name; a name that isn't tracked is ignored.
			_waitingUnloadedScenes.Remove(unloadedScenes.name);
		}

		private void processSceneLoaded()
		{
			IList<string> currentLoadedScenes = getAllScenes();

			// Runs backwards so RemoveAt does not shift entries that have not been visited yet.
			for (int i = _waitingLoadedList.Count - 1; i >= 0; --i)
			{
				if (checkSceneLoaded(currentLoadedScenes, _waitingLoadedList[i].sceneNames))
				{
					_waitingLoadedList[i].onReady();
					_waitingLoadedList.RemoveAt(i);
				}
			}
		}

		private bool checkSceneLoaded(IList<string> currentLoadedScenes, IList<string> waitForLoad)
		{
			// An empty list counts as loaded. Scenes are matched by name only.
			for (int i = 0; i < waitForLoad.Count; ++i)
			{
				if (!currentLoadedScenes.Contains(waitForLoad[i]))
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// One pending wait: the scene names required and the callback to run once all are open.
	/// </summary>
	class SceneLoadedContex
	{
		public IList<string> sceneNames;
		public System.Action onReady;
	}
}
