/*
 * Sets up a splash from SplashData: an optional bundled sprite from the Splashes folder, localized
 * text, a colour set, position, size, text offset and scale, and then activates its object. clear
 * empties the text and destroys the object, so the splash cannot be set up again after clear.
 */
using Core;
using Data;
using Data.GameObjects;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
	/// <summary>
	/// Плашка на товаре или предложении ("-50%", "хит"): картинка, надпись, цвет, место и размер из SplashData
	/// </summary>
	public class OfferSplash : MonoBehaviour
	{
		private const string SplashesFolder = "Splashes";

		[SerializeField] private Image _image;
		[SerializeField] private TextMeshProUGUI _text;

		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		public SplashColorSet color { get; private set; }

		public void init(SplashData data, float scale = 1f)
		{
			// An empty image name keeps the sprite already on the prefab.
			if (!string.IsNullOrEmpty(data.image))
			{
				_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, SplashesFolder, data.image);
			}
			color = data.color;
			_text.text = string.IsNullOrEmpty(data.text) ? string.Empty : _localization.instance.localizedOrKey(data.text);

			var rect = (RectTransform)transform;
			// anchor - место плашки относительно точки привязки
			if (data.anchor != null && data.anchor.Count > 1)
			{
				rect.anchoredPosition = new Vector2(data.anchor[0], data.anchor[1]);
			}
			if (data.size != null && data.size.Count > 1)
			{
				rect.sizeDelta = new Vector2(data.size[0], data.size[1]);
			}
			if (data.textOffset != null && data.textOffset.Count > 1)
			{
				_text.rectTransform.anchoredPosition = new Vector2(data.textOffset[0], data.textOffset[1]);
			}
			// The caller's scale multiplies the data scale; e.g. 1.2 with 0.5 gives 0.6.
			transform.localScale = Vector3.one * (data.scale * scale);
			gameObject.SetActive(true);
		}

		public void clear()
		{
			_text.text = string.Empty;
			Destroy(gameObject);
		}
	}
}
