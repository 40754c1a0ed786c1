/*
 * One selectable row in the message list: it shows the translated text, toggles its selection
 * marker and activates itself. Start tints that marker with the action color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.TauntMessage
{
	public class TauntMessagePicker : MonoBehaviour
	{
		[SerializeField] private Text _messageText;
		[SerializeField] private GameObject _selected;

		private void Start()
		{
			_selected.GetComponent<Image>().color = GUIConstant.ColorAction;
		}
		
		public void show(bool selected, string localeId)
		{
			GetComponent<GUILocalized>().translate(_messageText, localeId);
			_selected.SetActive(selected);
			
			gameObject.SetActive(true);
		}
	}
}
