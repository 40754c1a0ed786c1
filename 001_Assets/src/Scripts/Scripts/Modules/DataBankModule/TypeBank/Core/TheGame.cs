using System;
using System.Linq;
using Core;
using Platform;
using UnityEngine;

/// <summary>
/// Точка входа: строит контейнер сервисов из всех IServiceInitializer сборки и создаёт постоянный объект
/// с компонентами, которые живут всю игру (HomeThread, планировщик, менеджер бандлов) и глобальным канвасом интерфейса
/// </summary>
public static class TheGame
{
	public const string PermanentObjectName = "PermanentGameObjects";

	public static IoC ioc { get; private set; }

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	public static void start()
	{
		ioc = new IoC();

		foreach (Type type in typeof(TheGame).Assembly.GetTypes()
			.Where(type => typeof(IServiceInitializer).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
			.OrderBy(type => type.FullName))
		{
			((IServiceInitializer)Activator.CreateInstance(type)).registerServices(ioc);
		}

		GameObject permanent = new GameObject(PermanentObjectName, typeof(HomeThread), typeof(GameSchedulerHelper), typeof(ResourceManagerGameObject));
		UnityEngine.Object.DontDestroyOnLoad(permanent);
		// they belong to the additive scene of their name once PermanentGameObjects.init has loaded it
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (scene.name == PermanentObjectName)
				UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(permanent, scene);
		};
		GameGUI.GUICanvasGlobalContainer canvas = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUI/" + nameof(GameGUI.GUICanvasGlobalContainer)), permanent.transform).GetComponent<GameGUI.GUICanvasGlobalContainer>();
		// the top panel waits for the first screen's UI mode (GUIManager shows it)
		canvas.statsPanel.gameObject.SetActive(false);
	}
}
