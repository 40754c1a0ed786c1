/*
 * Shows a currency icon, chosen by the enum's integer value, and a count text; missing references
 * are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	/// <summary>
	/// Цена в валюте: значок валюты и количество
	/// </summary>
	public class CurrencyItem : MonoBehaviour
	{
		[SerializeField] private Text _value;
		[SerializeField] private Image _icon;
		[SerializeField] private Sprite[] _icons;

		public void show(Currency.Type currencyType)
		{
			// A value past the end of _icons leaves the current sprite unchanged.
			if (_icon != null && _icons != null && (int)currencyType < _icons.Length)
			{
				_icon.sprite = _icons[(int)currencyType];
			}
		}

		public void set(int count)
		{
			if (_value != null)
			{
				_value.text = count.ToString();
			}
		}
	}
}
