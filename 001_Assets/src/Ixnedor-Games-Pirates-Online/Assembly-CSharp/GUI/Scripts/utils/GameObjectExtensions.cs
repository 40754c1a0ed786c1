using UnityEngine;

namespace GameGUI
{
	// Создание элементов интерфейса из шаблонов
	public static class GameObjectExtensions
	{
		// копия шаблона в parent; компонент T копии
		public static T InstantiateInParent<T>(this GameObject prefab, Transform parent, bool worldPositionStays = false)
		{
			GameObject instance = Object.Instantiate(prefab, parent, worldPositionStays);
			instance.SetActive(true);
			return instance.GetComponent<T>();
		}
	}
}
