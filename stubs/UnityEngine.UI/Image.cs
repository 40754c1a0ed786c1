// Stand-in for Unity UI (UnityEngine.UI.Image, RawImage): holds sprite, texture, fill; no rendering.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value; } }
		public bool fillClockwise { get; set; } = true;
		// No sprite metrics headless: a blank sprite has no size.
		public virtual float preferredWidth { get { return 0f; } }
		public virtual float preferredHeight { get { return 0f; } }
		public virtual void SetNativeSize() { }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect { width = 1f, height = 1f };
	}
}
