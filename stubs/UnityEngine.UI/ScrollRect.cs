// Stand-in for Unity UI (UnityEngine.UI.ScrollRect): holds content, scroll position and velocity; a new position fires onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[System.Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		Vector2 m_Position = new Vector2(0f, 1f);

		[SerializeField] RectTransform m_Content;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Vector2 normalizedPosition
		{
			get { return m_Position; }
			set
			{
				if (value.x == m_Position.x && value.y == m_Position.y) return;
				// Only stored and reported; Unity also moves the content to match the new
				// position.
				m_Position = value;
				onValueChanged.Invoke(value);
			}
		}

		public float verticalNormalizedPosition
		{
			get { return m_Position.y; }
			set { normalizedPosition = new Vector2(m_Position.x, value); }
		}

		public virtual void StopMovement() { velocity = new Vector2(0f, 0f); }
	}
}
