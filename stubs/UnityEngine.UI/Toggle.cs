// Stand-in for Unity UI (UnityEngine.UI.Toggle): isOn fires onValueChanged when it changes; a click flips it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool notify)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (notify) onValueChanged.Invoke(value);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// A null eventData passes as a left click here; Unity reads its button directly.
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (!enabled || !IsInteractable()) return;
			isOn = !isOn;
		}
	}
}
