using System;
using UnityEngine;

public class GestureSelectArrow : MonoBehaviour
{
	public int selectId;
	public event Action<int> onClick;

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (onClick != null)
			{
				onClick(selectId);
			}
		}
	}
}
