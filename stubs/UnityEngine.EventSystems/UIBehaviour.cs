// Stand-in for Unity UI (UnityEngine.EventSystems.UIBehaviour): the base of the UI components, no rendering.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnDestroy() { }
	}
}
