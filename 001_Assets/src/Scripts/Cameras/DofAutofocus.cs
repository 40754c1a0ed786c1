using System;
using UnityEngine;

/// <summary>
/// Автофокус глубины резкости камеры боя. Экран боя узнаёт о его включении через onEnabled и сам решает, оставить ли его включённым.
/// </summary>
public class DofAutofocus : MonoBehaviour
{
	public static event Action onEnabled;

	private void OnEnable()
	{
		if (onEnabled != null)
		{
			onEnabled();
		}
	}
}
