/*
 * Shows a dialog telling the user the client is too old. Awake resets both buttons' listeners: one
 * opens a help FAQ entry, the other opens the app's store page.
 */
using UnityEngine.UI;
using UnityEngine;
using Common;

namespace GameGUI
{
	public class ClientTooOldWindow : GUIDialog
	{
		[SerializeField]
		private ButtonExtended _openHelpShiftButton;

		[SerializeField]
		private ButtonExtended _openUrlButton;

		protected override void Awake()
		{
			base.Awake ();

			// Existing listeners are cleared first, so each button ends up with only this handler.
			_openHelpShiftButton.onClick.RemoveAllListeners();
			_openHelpShiftButton.onClick.AddListener(openHelpshiftUpdateHelpURL);

			_openUrlButton.onClick.RemoveAllListeners ();
			_openUrlButton.onClick.AddListener (PhoneUtility.openApplicationInStore);
		}

		private void openHelpshiftUpdateHelpURL()
		{
			HelpshiftHelper.showFAQ ("102");
		}
	}
}
