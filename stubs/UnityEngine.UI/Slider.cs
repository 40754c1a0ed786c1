// Stand-in for Unity UI (UnityEngine.UI.Slider): value kept within min/max fired on change.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		[SerializeField] RectTransform m_FillRect;

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }

		public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public float normalizedValue
		{
			get { return m_MinValue == m_MaxValue ? 0f : Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
			set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * Clamp01(value); }
		}

		static float Clamp01(float v) { return v < 0f ? 0f : v > 1f ? 1f : v; }

		/// <summary>
		/// Unlike Unity, nothing resizes fillRect or rounds to whole numbers here; the value is
		/// only clamped and the callback raised.
		/// </summary>
		protected virtual void Set(float input, bool sendCallback)
		{
			float lo = System.Math.Min(m_MinValue, m_MaxValue), hi = System.Math.Max(m_MinValue, m_MaxValue);
			float v = input < lo ? lo : input > hi ? hi : input;
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}
	}
}
