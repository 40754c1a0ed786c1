/*
 * Raises onClick with selectId when the main camera's nearest ray hit on a mouse press is this
 * object or a child of it.
 */
using System;
using UnityEngine;

public class GestureSelectArrow : MonoBehaviour
{
	public int selectId;
	public event Action<int> onClick;

	private void Update()
	{
		RaycastHit hit;
		if (Input.GetMouseButtonDown(0) && Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform.IsChildOf(transform))
		{
			if (onClick != null)
			{
				onClick(selectId);
			}
		}
	}
}
