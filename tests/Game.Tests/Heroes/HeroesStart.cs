using System;
using Game.Tests.Utilities;
using UnityEngine;

namespace Game.Tests.Heroes
{
	/// <summary>
	/// The start to the first region against the stand-in, shared by the tests of a class. The hero collection window's
	/// placeholder prefab gets the child "Divider" that its tabs are put after (TabPanel.createAfterDivider), as the real prefab has.
	/// </summary>
	public sealed class HeroesStart : IDisposable
	{
		public HeroesStart()
		{
			start = new ServerStart();
			// A failed start throws here, so every test of the class fails at its fixture rather
			// than one by one.
			if (!start.toFirstRegion())
				throw new InvalidOperationException("the start did not reach the first region");
			GameObject window = Resources.Load<GameObject>("GUI/Dialogs/HeroCollectionWindow");
			new GameObject("Divider").transform.SetParent(window.transform, false);
		}

		public ServerStart start { get; private set; }

		/// <summary>
		/// Resolved from the container on each use.
		/// </summary>
		public IPlayerState player { get { return start.ioc.getClass<IPlayerState>(); } }

		public void Dispose()
		{
			start.Dispose();
		}
	}
}
