using System;
using System.Linq;
using Core;
using UnityEngine;

/// <summary>
/// Точка входа: строит контейнер сервисов из всех IServiceInitializer сборки и запускает HomeThread
/// </summary>
public static class TheGame
{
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

		ioc.getClass<IHomeThreadHelper>();
	}
}
