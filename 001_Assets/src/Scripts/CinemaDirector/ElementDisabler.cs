using UnityEngine;

// Держит элемент выключенным: пока компонент на объекте, объект не включается (ChangeEnabled снимает его перед включением)
public class ElementDisabler : MonoBehaviour
{
	private void OnEnable()
	{
		gameObject.SetActive(false);
	}
}
