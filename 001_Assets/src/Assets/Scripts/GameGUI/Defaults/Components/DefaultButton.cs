using UnityEngine;
using UnityEngine.EventSystems;

namespace GameGUI
{
	// Кнопка по умолчанию: при показе становится выбранным объектом EventSystem (ей уходит Submit/Enter)
	public class DefaultButton : MonoBehaviour
	{
		private void OnEnable()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
