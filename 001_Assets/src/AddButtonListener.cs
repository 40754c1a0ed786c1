/*
 * Adds a stored callback to a Button's click event in init, and removes it in OnDestroy if the
 * button still exists, so clicks run the callback only while this component lives.
 */
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI
{
	public class AddButtonListener : MonoBehaviour
	{
        private Button _underButton;
        private System.Action _onUnderButtonClicked;
		
		public void init(Button underButton, System.Action onUnderButtonClicked)
		{
			_underButton = underButton;
			_onUnderButtonClicked = onUnderButtonClicked;

			_underButton.onClick.AddListener(underButtonClicked);
		}

		private void OnDestroy()
		{
			if (_underButton)
			{
				_underButton.onClick.RemoveListener(underButtonClicked);
			}
		}

		private void underButtonClicked()
		{
            _onUnderButtonClicked();
		}
	}
}
