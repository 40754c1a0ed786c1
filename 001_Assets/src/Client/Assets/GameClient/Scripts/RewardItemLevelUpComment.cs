using TMPro;
using UnityEngine;

namespace GameGUI
{
	/// <summary>
	/// Подпись под наградой-повышением уровня героя в окне предложения: до какого уровня поднимется герой
	/// </summary>
	public class RewardItemLevelUpComment : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _levelText;

		public void init(int level)
		{
			_levelText.text = level.ToString();
		}
	}
}
