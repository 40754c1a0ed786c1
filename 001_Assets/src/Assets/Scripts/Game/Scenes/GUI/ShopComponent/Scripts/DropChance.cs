/*
 * Fills one drop-chance row: the icon comes from the bundle DropChance/<img> by the lowercased
 * rarity name, the count and chance texts are shown as given, and the rarity stays readable to
 * callers.
 */
using Data.GameObjects;
using GameGUI;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
	/// <summary>
	/// Строка шансов выпадения в сундуке: редкость, сколько карт выпадает, шанс
	/// </summary>
	public class DropChance : MonoBehaviour
	{
		[SerializeField] private Image _image;
		[SerializeField] private TextMeshProUGUI _countText;
		[SerializeField] private TextMeshProUGUI _chanceText;

		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

		public GOHeroRarity rarity { get; private set; }

		public void set(GOHeroRarity rarity, string dropCount, string chance, DropImgEnum img)
		{
			this.rarity = rarity;
			_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "DropChance/" + img, rarity.ToString().ToLower());
			_countText.text = dropCount;
			_chanceText.text = chance;
		}
	}
}
