/*
 * Re-raises the component's OnEnable and OnDisable as assignable callbacks, skipping unassigned
 * ones.
 */
using System;
using UnityEngine;

namespace Helpers
{
	public class LifecycleWatcher : MonoBehaviour
	{
		public Action OnEnabling;
		public Action OnDisabling;

		private void OnEnable()
		{
			if(OnEnabling != null)
				OnEnabling();
		}

		private void OnDisable()
		{
			if(OnDisabling != null)
				OnDisabling();
		}
	}
}
