// Stand-in for Unity UI (UnityEngine.UI.Dropdown): holds its options and value; value fires onValueChanged and updates the caption.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public string text { get; set; }
		}

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;

		public Text captionText { get; set; }
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options; }
			// A null list becomes an empty one here; in Unity the refresh that follows throws.
			set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				// With no options this sets 0, where Unity ignores the set.
				int v = m_Options.Count == 0 ? 0 : System.Math.Max(0, System.Math.Min(value, m_Options.Count - 1));
				if (m_Value == v) return;
				m_Value = v;
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (captionText == null) return;
			var data = m_Value < m_Options.Count ? m_Options[m_Value] : null;
			captionText.text = data != null && data.text != null ? data.text : "";
		}

		public void AddOptions(List<string> options)
		{
			foreach (var s in options) m_Options.Add(new OptionData { text = s });
			RefreshShownValue();
		}

		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
	}
}
