// Stand-in for Unity UI (UnityEngine.UI.InputField): text fires onValueChanged when it changes; focus ends with onEndEdit; no keyboard.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[System.Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[System.Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		protected TouchScreenKeyboard m_Keyboard;
		string m_Text = "";
		bool m_HasFocus;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		[System.Obsolete("onValueChange has been renamed to onValueChanged")]
		public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }

		public bool isFocused { get { return m_HasFocus; } }
		public int selectionFocusPosition { get; set; }

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		protected virtual void SetText(string value, bool sendCallback)
		{
			value = value ?? "";
			if (m_Text == value) return;
			m_Text = value;
			if (selectionFocusPosition > m_Text.Length) selectionFocusPosition = m_Text.Length;
			if (sendCallback) onValueChanged.Invoke(m_Text);
		}

		public override void Select()
		{
			base.Select();
			if (IsInteractable()) { m_HasFocus = true; m_Keyboard = TouchScreenKeyboard.Open(m_Text); } // a touch device opens its keyboard
		}

		// Ends editing: focus is lost and onEndEdit gets the text, as when the player leaves the field.
		public void DeactivateInputField()
		{
			if (!m_HasFocus) return;
			m_HasFocus = false;
			onEndEdit.Invoke(m_Text);
		}
	}
}
