/*
 * Sale badge shown beside a PriceElement. It displays the discounted real-money text and swaps its
 * label between a normal sprite (index 0) and a dark sprite (index 1). It also exposes a nested
 * PriceElement for discounted in-game prices, which is found among its children when not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI;

public class SalePayIcon : MonoBehaviour
{
	[SerializeField]
	private Sprite[] _labelSprites;
	[SerializeField]
	private Image _labelImage;
	[SerializeField]
	private Text _priceText;
	[SerializeField]
	private PriceElement _priceElement;

	public PriceElement priceElement
	{
		get
		{
			if (_priceElement == null)
			{
				_priceElement = gameObject.GetComponentInChildren<PriceElement>();
			}

			return _priceElement;
		}
	}

	public void setPrice(string realPrice)
	{
		_priceText.gameObject.SetActive(true);
		_priceText.text = realPrice;
	}

	public void setDarkLabel()
	{
		if (_labelImage != null && _labelSprites.Length > 1)
		{
			_labelImage.sprite = _labelSprites[1];
		}
	}

	public void setNormalLabel()
	{
		if (_labelImage != null && _labelSprites.Length > 0)
		{
			_labelImage.sprite = _labelSprites[0];
		}
	}
}
