/*
 * Turns pointer clicks into an onClick event and drops clicks that arrive while the base class
 * reports a drag.
 */
using UnityEngine.EventSystems;
using System;

public class CabinInfoButtonRedirect : GlobalMapInputRedirect, IPointerClickHandler
{
	public event Action onClick;

	public void OnPointerClick(PointerEventData eventData)
	{
        if (_isDragging)
        {
            return;
        }

		if (onClick != null)
		{
			onClick();
		}
	}
}
