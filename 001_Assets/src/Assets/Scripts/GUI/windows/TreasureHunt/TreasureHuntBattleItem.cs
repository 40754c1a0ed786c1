using Game.Mission;

using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.TreasureHunt
{
	/// <summary>
	/// Бой (эпизод миссии) охоты в карточке охоты: номер, пройден ли, следующий ли к бою, кончились ли ходы;
	/// в полном виде - ещё и отряд противника (число и уровень бойцов эпизода)
	/// </summary>
	public class TreasureHuntBattleItem : MonoBehaviour
	{
		[SerializeField] private Text _number = null;
		[SerializeField] private GameObject _doneMark = null;
		[SerializeField] private GameObject _currentMark = null;
		[SerializeField] private GameObject _turnsOutMark = null;
		[SerializeField] private GameObject _fullInfo = null;
		[SerializeField] private Text _troopCount = null;
		[SerializeField] private Text _level = null;

		public int index { get; private set; }
		public string episodeId { get; private set; }

		public void init(int index, MissionWrapper wrapper, string episodeId, bool isCurrent, bool isDone, bool isTurnsOut)
		{
			this.index = index;
			this.episodeId = episodeId;

			_number.text = (index + 1).ToString();
			_doneMark.SetActive(isDone);
			_currentMark.SetActive(isCurrent);
			_turnsOutMark.SetActive(isTurnsOut);

			Data.GameObjects.GOLevelObject episode = null;
			if (wrapper != null && wrapper.missionTemplate != null && wrapper.missionTemplate.episodes != null)
				wrapper.missionTemplate.episodes.TryGetValue(episodeId, out episode);

			_troopCount.text = episode != null && episode.troop != null ? episode.troop.Count.ToString() : string.Empty;
			_level.text = episode != null ? episode.level.ToString() : string.Empty;
		}

		public void setFullMode(bool fullMode)
		{
			_fullInfo.SetActive(fullMode);
		}
	}
}
