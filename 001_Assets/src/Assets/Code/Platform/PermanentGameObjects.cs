/*
 * Keeps one set of global objects alive across scenes. init loads the scene named PermanentGO
 * additively. createGlobalGameobjects instantiates the Global_Gameobjects prefab from Resources
 * and parents it under the object found by that same name. refreshGlobalGameobjects destroys that
 * instance and builds a new one, but only if an instance already exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Server.Auxiliary;

namespace Platform
{
	public static class PermanentGameObjects
	{
		private const string GlobalGO = "Global_Gameobjects";
		private const string PermanentGO = "PermanentGameObjects";

		[InitOnFirstStartHomeThread]
		public static void init()
		{
			SceneManager.LoadScene(PermanentGO, LoadSceneMode.Additive);
		}

		public static void createGlobalGameobjects()
		{
			// GameObject.Find returns null until the object named like the scene exists. Unity
			// finishes a LoadScene call on the next frame, so this must run after init's load has
			// completed.
			GameObject homeThread = GameObject.Find(PermanentGO);
			GameObject global = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(GlobalGO));
			global.name = GlobalGO;
			global.transform.SetParent(homeThread.transform);
		}

		public static void refreshGlobalGameobjects()
		{
			GameObject old = GameObject.Find(GlobalGO);

			if (old == null)
			{
				return;
			}

			// DestroyImmediate removes the old instance now rather than at the end of the frame,
			// so a later Find(GlobalGO) cannot pick the stale copy over the new one with the same
			// name.
			UnityEngine.Object.DestroyImmediate(old);
			createGlobalGameobjects();
		}
	}
}
