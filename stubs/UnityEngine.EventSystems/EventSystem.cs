// Stand-in for Unity UI (UnityEngine.EventSystems.EventSystem): holds the selected object; no input, the pointer is over nothing; raycasters hit what lies under a point.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		/// <summary>
		/// Always false here; Unity reports whether the pointer is over a UI object.
		/// </summary>
		public bool IsPointerOverGameObject() { return false; }
	}

	// A raycaster adds the objects under the pointer, topmost first.
	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module;
	}
}
