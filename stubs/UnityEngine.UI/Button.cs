// Stand-in for Unity UI (UnityEngine.UI.Button): a click while interactable invokes onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			// Unity also needs the object active here; this checks enabled only.
			if (!enabled || !IsInteractable()) return;
			onClick.Invoke();
		}
	}
}
