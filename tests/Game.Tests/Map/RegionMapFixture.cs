using System;
using Core;
using Game.MapObjects.Data;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Map
{
	/// <summary>The first region with its scene objects (as the region's scene holds them), against the server stand-in</summary>
	public sealed class RegionMapFixture : IDisposable
	{
		/// <summary>
		/// Each name must match an object that the region's model looks up.
		/// </summary>
		public static readonly string[] SceneObjectNames = { "chest_1", "chest_2", "tortuga_1", "tortuga_2", "tortuga_3", "ship_1", "region_1", "region_2", "tavern_region_1", "weekly", "clan_boss_kraken", "pvp_ship_region_1_2001" };

		public RegionMapFixture()
		{
			start = new ServerStart();
			foreach (string name in SceneObjectNames)
			{
				GameObject sceneObject = new GameObject(name);
				sceneObject.AddComponent<SceneObject>();
				// The objects must outlive the scene load into the first region.
				UnityEngine.Object.DontDestroyOnLoad(sceneObject);
			}
			// the pool of the region's daily chests: its points, and the chest prefab it copies
			GameObject pool = new GameObject(DailyChests);
			ObjectsPool chests = pool.AddComponent<ObjectsPool>();
			chests.sceneObject = Resources.Load<SceneObject>("Map/daily_chest");
			// There are two points while the chest settings allow one chest, so one point stays
			// empty.
			for (int i = 1; i <= 2; i++)
				new GameObject("point_" + i).transform.SetParent(pool.transform);
			UnityEngine.Object.DontDestroyOnLoad(pool);
			// Must come after the scene objects and the pool exist, since the region picks them up
			// when it loads.
			Assert.True(start.toFirstRegion());
		}

		public const string DailyChests = "daily_chest@sc_region_1";

		public ServerStart start { get; private set; }

		public T get<T>() where T : class
		{
			return start.ioc.getClass<T>();
		}

		/// <summary>The region's object as the region's model gives it</summary>
		public MapObject mapObject(string name)
		{
			// A new model on each call, so states reflect the player's current missions.
			IRegionModel model = get<ISmartFactory<IRegionModel>>().create() as IRegionModel;
			model.init(ServerStart.FirstRegion);
			return model.getObject(name);
		}

		/// <summary>A tap on the object, as the region's presenter calls the interactor</summary>
		public bool tap(string name)
		{
			return get<IRegionObjectsInteractor>().sceneObjectInteract(mapObject(name), new Data.Position4D(0f, 0f, 0f));
		}

		public T window<T>() where T : Component
		{
			// Null when no window is open or the open one is of another type.
			return get<IGUIManager>().currentWindow as T;
		}

		// closes the open windows and those that open at the idle moment that follows (the current offer...)
		public void closeWindows()
		{
			start.closeWindows();
		}

		// runs until the condition holds, closing the windows that come before it (they block the map's idle moment)
		public bool runUntilClosingWindows(Func<bool> condition)
		{
			IGUIManager gui = get<IGUIManager>();
			return start.runUntil(() =>
			{
				if (condition())
					return true;
				// Windows opening on arrival block the map's idle moment, so each one is closed on
				// every frame until the condition holds.
				if (gui.currentWindow != null)
					gui.currentWindow.close();
				return false;
			}, 10);
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}
}
