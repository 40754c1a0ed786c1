// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): no scene files; a loaded scene is a placeholder holding
// one root object named after the scene, with the MonoBehaviour whose class has the scene's name (matched exactly, then ignoring case;
// a region scene sc_region_<n> holds the region screen, see Engine.NamedScenes).
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static void clearHandlers() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

		public static int sceneCount { get { return Engine.scenes.Count; } }
		public static int sceneCountInBuildSettings { get { return Engine.scenes.Count; } }

		public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Scene previous = GetActiveScene();
			Engine.activeScene = scene.data;
			if (previous != scene) activeSceneChanged?.Invoke(previous, scene);
			return true;
		}

		public static Scene GetSceneAt(int index) { return new Scene(Engine.scenes[index]); }

		public static Scene GetSceneByName(string name)
		{
			foreach (Engine.SceneData s in Engine.scenes) if (s.name == name) return new Scene(s);
			return new Scene(null);
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		// Completes at once: Single mode first unloads the other scenes (objects kept by DontDestroyOnLoad stay).
		public static void LoadScene(string sceneName, LoadSceneMode mode) { load(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		// Done on the next frame (or later, while allowSceneActivation is false).
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.nextFrame(() =>
			{
				if (!op.allowSceneActivation) return false;
				load(sceneName, mode);
				op.complete();
				return true;
			});
			return op;
		}

		static void load(string sceneName, LoadSceneMode mode)
		{
			Scene previous = new Scene(Engine.scenes.Count > 0 ? Engine.activeScene : null);
			if (mode == LoadSceneMode.Single)
				foreach (Engine.SceneData s in Engine.scenes.ToArray()) unload(s);
			Scene scene = new Scene(Engine.loadScene(sceneName, mode == LoadSceneMode.Additive));
			sceneLoaded?.Invoke(scene, mode);
			Scene active = GetActiveScene();
			if (previous != active) activeSceneChanged?.Invoke(previous, active);
		}

		static void unload(Engine.SceneData s)
		{
			Engine.unloadScene(s);
			sceneUnloaded?.Invoke(new Scene(s));
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene) { Engine.moveToScene(go, scene.data); }

		public static bool UnloadScene(string sceneName) { return UnloadScene(GetSceneByName(sceneName)); }
		public static bool UnloadScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			unload(scene.data);
			return true;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		// Destroys what the scene holds on the next frame; null for a scene that is not loaded.
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.isLoaded) return null;
			AsyncOperation op = new AsyncOperation();
			Engine.nextFrame(() =>
			{
				if (scene.isLoaded) unload(scene.data);
				op.complete();
				return true;
			});
			return op;
		}
	}
}
