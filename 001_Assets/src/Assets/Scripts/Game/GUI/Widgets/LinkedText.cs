/*
 * On click, finds the TextMeshPro link under the mouse position and opens its link ID as a URL;
 * clicks that hit no link, shown by index -1, do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LinkedText : MonoBehaviour, IPointerClickHandler {
	public TextMeshProUGUI text;


	public void OnPointerClick(PointerEventData eventData)
	{
		var linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, text.canvas.worldCamera);
		if (linkIndex != -1)
		{
			TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
			Application.OpenURL(linkInfo.GetLinkID());
		}
	}
}
