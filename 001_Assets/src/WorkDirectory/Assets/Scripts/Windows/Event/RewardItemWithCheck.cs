using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Награда этапа клан-квеста: количество; этап пройден - вместо количества галочка
	public class RewardItemWithCheck : MonoBehaviour
	{
		[SerializeField] private Text _text;
		[SerializeField] private GameObject _check;

		public void update(int value, bool isDone)
		{
			_text.text = GUIUtils.formatNumber(value);
			_text.gameObject.SetActive(!isDone);
			_check.SetActive(isDone);
		}
	}
}
