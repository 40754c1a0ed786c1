/*
 * Each frame, sizes the title to its preferred width and lets the owner text take its preferred
 * width. The owner's width is capped at the container width minus 440 reserved units (250 title,
 * 100 close button, 90 ellipsis and space).
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace GameGUI.Other.TextEllipsis
{

	public class TextEllipsisLayoutGroup : MonoBehaviour
	{
		private const int TitleMinWidth = 250;
		private const int CloseButtonMinWidth = 100;
		private const int EllipsisPlusSpace = 90;

		[SerializeField]
		private LayoutElement titleLayout;
		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private LayoutElement ownerLayout;
		[SerializeField]
		private TextMeshProUGUI owner;

		private float _allButOwnerMinWidth;

		void Start()
		{
			titleLayout.minWidth = TitleMinWidth;
			_allButOwnerMinWidth = TitleMinWidth + CloseButtonMinWidth + EllipsisPlusSpace;
		}

		void Update()
		{
			owner.CalculateLayoutInputHorizontal();
			title.CalculateLayoutInputHorizontal();
			titleLayout.preferredWidth = title.preferredWidth;
			// For example, an 800-wide container caps the owner at 360, so an owner preferring 500
			// gets a min width of 360.
			float maxOwnerSize = GetComponent<RectTransform>().rect.width - _allButOwnerMinWidth;
			ownerLayout.minWidth = Mathf.Min(owner.preferredWidth, maxOwnerSize);
		}
	}
}
