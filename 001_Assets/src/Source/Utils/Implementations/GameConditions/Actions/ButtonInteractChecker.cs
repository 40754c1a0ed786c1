using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Quest
{
	/// <summary>
	/// Сообщает о каждом клике/тапе объект интерфейса, по которому кликнули (null - мимо интерфейса)
	/// </summary>
	public class ButtonInteractChecker : MonoBehaviour
	{
		public event Action<GameObject> onClick;

		private void Update()
		{
			if (!Input.GetMouseButtonUp(0))
			{
				return;
			}

			GameObject clickedObject = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
			if (onClick != null)
			{
				onClick(clickedObject);
			}
		}
	}
}
