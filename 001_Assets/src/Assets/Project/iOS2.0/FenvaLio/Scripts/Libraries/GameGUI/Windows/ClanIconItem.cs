/*
 * One clan-avatar tile with two roles. Through init it is a grid choice showing a single
 * background, emblem or colour; through updateAvatar and changeLogo it is the composed logo
 * preview that layers the border, back and emblem images. The preview stores the chosen id for
 * each part in _selectedElements and joins them into the "background;backColor;emblem;emblemColor"
 * string of formattedId, the same layout updateAvatar splits. Sprites and colours come from the
 * lazily injected IClanHelper. Clicking a grid tile marks it as checked and raises ClickGridItem
 * with its type and GameObject name.
 */
using Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
	public class ClanIconItem : MonoBehaviour
	{
		public event Action<ImageType, string> ClickGridItem;

		[SerializeField] private Image _borderImage;
		[SerializeField] private Image _backImage;
		[SerializeField] private Image _gameImage;
		[SerializeField] private Button _button;
		[SerializeField] private GameObject _checked;

		private string _elementId;
		private LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();
		/// <summary>
		/// All four parts start empty, so formattedId is ";;;" until changeLogo fills them in;
		/// choosing only background "b1" gives "b1;;;".
		/// </summary>
		private Dictionary<ImageType, string> _selectedElements = new Dictionary<ImageType, string>()
		{
			{ImageType.Background, string.Empty},
			{ImageType.BackColor, string.Empty},
			{ImageType.Emblem, string.Empty},
			{ImageType.EmblemColor, string.Empty},
		};

		public string formattedId
		{
			get
			{
				return string.Format("{0};{1};{2};{3}", _selectedElements[ImageType.Background],
				_selectedElements[ImageType.BackColor],
				_selectedElements[ImageType.Emblem],
				_selectedElements[ImageType.EmblemColor]);
			}
		}

		public Color backColor
		{
			get
			{
				return _backImage.color;
			}
		}

		public string elementId
		{
			get
			{
				return _elementId;
			}
		}

		public void init(ImageType imageType, string elementId)
		{
			// The GameObject name doubles as the element id: selectItem reports name, and the
			// window finds tiles by name.
			name = elementId;
			_elementId = elementId;
			switch (imageType)
			{
				case ImageType.Background:
					_gameImage.sprite = _clanHelper.instance.getBackgroundSprite(elementId);
					break;
				case ImageType.Emblem:
					_gameImage.sprite = _clanHelper.instance.getEmblemSprite(elementId);
					break;
				// Colour tiles show only the tinted back image, with the foreground image hidden.
				case ImageType.BackColor:
					_backImage.color = _clanHelper.instance.getColor(elementId);
					_gameImage.gameObject.SetActive(false);
					break;
				case ImageType.EmblemColor:
					_backImage.color = _clanHelper.instance.getColor(elementId);
					_gameImage.gameObject.SetActive(false);
					break;
			}

			// Every init call adds another listener, so calling it twice on one tile would raise
			// ClickGridItem twice per click.
			_button.onClick.AddListener(() =>
			{
				activeItem(imageType);
			});
		}

		/// <summary>
		/// A null or empty id leaves the tile unchanged, and any other id must split into exactly
		/// four non-empty parts or the tile is hidden. For "b1;c2;e3;c4", b1 is the border and back
		/// sprite, c2 the back colour, e3 the emblem, and c4 tints both border and emblem. Because
		/// empty entries are dropped, "b1;;e3;c4" yields three parts and hides the tile.
		/// </summary>
		public void updateAvatar(string avatarId)
		{
			if (!string.IsNullOrEmpty(avatarId))
			{
				string[] avatarArray = avatarId.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				if (avatarArray.Length == 4)
				{
					gameObject.SetActive(true);
					Sprite back = _clanHelper.instance.getBackgroundSprite(avatarArray[0]);
					Color col = _clanHelper.instance.getColor(avatarArray[3]);
					_borderImage.sprite = back;
					_borderImage.color = col;
					_backImage.sprite = back;
					_backImage.color = _clanHelper.instance.getColor(avatarArray[1]);
					_gameImage.sprite = _clanHelper.instance.getEmblemSprite(avatarArray[2]);
					_gameImage.color = col;
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Uses the same layering as updateAvatar: a background sets both the border and back
		/// sprites, and an emblem colour tints both the emblem and the border. It records the id so
		/// formattedId reflects the choice.
		/// </summary>
		public void changeLogo(ImageType imageType, string elementId)
		{
			switch (imageType)
			{
				case ImageType.Background:
					Sprite backSprite = _clanHelper.instance.getBackgroundSprite(elementId);
					_borderImage.sprite = backSprite;
					_backImage.sprite = backSprite;
					break;
				case ImageType.Emblem:
					_gameImage.sprite = _clanHelper.instance.getEmblemSprite(elementId);
					break;
				case ImageType.BackColor:
					_backImage.color = _clanHelper.instance.getColor(elementId);
					break;
				case ImageType.EmblemColor:
					_gameImage.color = _clanHelper.instance.getColor(elementId);
					_borderImage.color = _clanHelper.instance.getColor(elementId);
					break;
			}

			_selectedElements[imageType] = elementId;
		}

		/// <summary>
		/// Tints the foreground of background or emblem tiles so they preview the currently chosen
		/// colour.
		/// </summary>
		public void changeItemColor(string id)
		{
			_gameImage.color = _clanHelper.instance.getColor(id);
		}

		/// <summary>
		/// Marks only this tile; clearing sibling tiles is left to the ClickGridItem subscriber.
		/// The event carries name, not _elementId.
		/// </summary>
		public void selectItem(ImageType imageType)
		{
			_borderImage.color = GUIConstant.CheckedElement;
			_checked.SetActive(true);
			if (ClickGridItem != null)
				ClickGridItem(imageType, name);
		}

		/// <summary>
		/// White undoes the highlight tint that selectItem puts on the border.
		/// </summary>
		public void unSelectItem()
		{
			_borderImage.color = Color.white;
			_checked.SetActive(false);
		}

		private void activeItem(ImageType imageType)
        {
			selectItem(imageType);
		}
	}
}
