/*
 * Tab button that stores its selected state as a "_Selected" suffix on the GameObject name.
 * setSelected appends or strips the suffix and recolours the label and the button image.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace GameGUI
{
	public class TabButton : MonoBehaviour
	{
		public Text text;
		public Button button
		{
			get
			{
				return GetComponent<Button>();
			}
		}

		[SerializeField] private Color _selected = Color.white;
		[SerializeField] private Color _deselected = Color.black;

		private const string SelectedMarker = "_Selected";

		public bool isSelected
		{
			// Skipping when the state is already set keeps the suffix from being appended twice.
			set
			{
				if(isSelected == value)
					return;
				setSelected(value);
			}
			get
			{
				return name.Contains(SelectedMarker);
			}
		}

		public bool isEnabled
		{
			set
			{
				gameObject.SetActive(value);
			}
			get
			{
				return gameObject.activeSelf;
			}
		}

		public virtual void setSelected(bool toSelected)
		{
			if(toSelected)
			{
				name = name + SelectedMarker;
			}
			else
			{
				name = name.Replace(SelectedMarker, string.Empty);
			}

			if(text != null)
			{
				// A selected label turns black; a deselected label uses the _selected colour.
				text.color = toSelected? Color.black : _selected;
			}

				if (button.image != null)
				{
					button.image.color = toSelected ? _selected : _deselected;
				}
		}
	}
}
