/*
 * Declares additive scene loading and unloading, choosing the active scene, and waiting on a set
 * of scenes with a completion callback. It also covers loaded-state checks and light probe
 * cleanup.
 */
using System.Collections.Generic;

namespace Platform
{
	/// <summary>
	/// Загрузка и выгрузка сцен с ожиданием их готовности
	/// </summary>
	public interface ISceneLoader
	{
		bool isAllWaitingScenesUnloaded { get; }

		void cleanLightProbes();
		void loadSceneAdditive(string sceneName);
		void unloadScene(string sceneName);
		IList<string> getAllScenes();
		void setActiveScene(string sceneName, bool onNextUpdate = true);
		void waitForScenes(IList<string> sceneNames, System.Action onDone);
		bool checkScenesLoaded(IList<string> sceneNames);
	}
}
