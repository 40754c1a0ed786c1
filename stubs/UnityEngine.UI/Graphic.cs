// Stand-in for Unity UI (UnityEngine.UI.Graphic, MaskableGraphic): holds colour and material; no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = new Color(1f, 1f, 1f, 1f);
		Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material != null ? m_Material : (m_Material = new Material()); } set { m_Material = value; } } // never null: the default material when none is set
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		// The fade tints only what is rendered (not 'color'), and nothing is rendered headless.
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
