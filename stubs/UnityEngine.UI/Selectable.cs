// Stand-in for Unity UI (UnityEngine.UI.Selectable, ColorBlock, AnimationTriggers): interactable state and pointer-driven selection state; no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[System.Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
					pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
					disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f,
				};
			}
		}
	}

	[System.Serializable]
	public class AnimationTriggers
	{
		public string pressedTrigger { get; set; } = "Pressed";
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		bool m_Interactable = true;
		bool m_PointerInside;
		bool m_PointerDown;

		public bool interactable
		{
			get { return m_Interactable; }
			set { if (m_Interactable == value) return; m_Interactable = value; DoStateTransition(currentSelectionState, false); }
		}

		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (m_PointerDown && m_PointerInside) return SelectionState.Pressed;
				if (EventSystem.current != null && gameObject != null && EventSystem.current.currentSelectedGameObject == gameObject) return SelectionState.Selected;
				return m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		/// <summary>
		/// Only the flag counts; Unity also returns false when a parent CanvasGroup disables
		/// interaction.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		// No rendering: the state is handed on; a colour tint sets no colour that the code reads back.
		protected virtual void DoStateTransition(SelectionState state, bool instant) { }

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Any pointer button presses and selects here; Unity's Selectable reacts only to the left
		/// button.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { m_PointerDown = true; if (IsInteractable()) Select(); DoStateTransition(currentSelectionState, false); }
		public virtual void OnPointerUp(PointerEventData eventData) { m_PointerDown = false; DoStateTransition(currentSelectionState, false); }
		public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; DoStateTransition(currentSelectionState, false); }
		/// <summary>
		/// Leaving while the button is held turns Pressed into Selected or Normal, since Pressed
		/// needs the pointer both down and inside.
		/// </summary>
		public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; DoStateTransition(currentSelectionState, false); }
	}
}
