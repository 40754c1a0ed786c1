/*
 * Forwards pointer and drag events received on this object to the scene's GlobalMapInputHandler,
 * found through SceneObjectInstance, so they reach the global map camera. Pointer enter and exit
 * are accepted but do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game.SceneObjects;

public class GlobalMapInputRedirect : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// True from the first OnDrag until OnEndDrag; OnBeginDrag does not set it.
	/// </summary>
	protected bool _isDragging;
	
	#region IPointerUpHandler implementation

	public void OnPointerUp(PointerEventData eventData)
	{
		SceneObjectInstance<GlobalMapInputHandler>.instance.OnPointerUp(eventData);
	}

	#endregion

	#region IPointerDownHandler implementation

	public void OnPointerDown(PointerEventData eventData)
	{
		SceneObjectInstance<GlobalMapInputHandler>.instance.OnPointerDown(eventData);
	}

	#endregion

	#region IBeginDragHandler implementation

	public void OnBeginDrag(PointerEventData eventData)
	{
		SceneObjectInstance<GlobalMapInputHandler>.instance.OnBeginDrag(eventData);
	}

	#endregion

	#region IDragHandler implementation

	public void OnDrag(PointerEventData eventData)
	{
		SceneObjectInstance<GlobalMapInputHandler>.instance.OnDrag(eventData);
		_isDragging = true;
	}

	#endregion

	#region IEndDragHandler implementation

	public void OnEndDrag(PointerEventData eventData)
	{
		SceneObjectInstance<GlobalMapInputHandler>.instance.OnEndDrag(eventData);
		_isDragging = false;
	}

	#endregion

	#region IPointerEnterHandler implementation

	public void OnPointerEnter(PointerEventData eventData)
	{

	}

	#endregion

	#region IPointerExitHandler implementation

	public void OnPointerExit(PointerEventData eventData)
	{

	}

	#endregion
}
