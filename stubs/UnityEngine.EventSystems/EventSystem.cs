// Stand-in for Unity UI (UnityEngine.EventSystems.EventSystem): holds the selected object; no input, the pointer is over nothing.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public bool IsPointerOverGameObject() { return false; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
	}
}
