/*
 * Shows one tournament participant row from a UserWrapper and reports attack presses through
 * onAttackButton. update fills in the place, score, change arrows, self and in-battle marks, and a
 * profile view that is created on the first call. changeVisibleInfo then switches the row between
 * the score and attack view and the rewards view by tab, using the wrapper that update stored.
 */
using System;

using Data.GameObjects;

using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Строка участника в окне турнира: место (и его изменение для себя), профиль, очки или награда за место, атака
	/// </summary>
	public class TournamentUser : MonoBehaviour
	{
		[SerializeField] private Text _place = null;
		[SerializeField] private Text _score = null;
		[SerializeField] private GameObject _placeUp = null;
		[SerializeField] private GameObject _placeDown = null;
		[SerializeField] private GameObject _selfBackground = null;
		[SerializeField] private GameObject _inBattle = null;
		[SerializeField] private RewardPanel _reward = null;
		[SerializeField] private Button _attackButton = null;

		private ProfileView _profile;
		private UserWrapper _data;

		public Action onAttackButton;

		private void Awake()
		{
			_attackButton.onClick.RemoveAllListeners();
			_attackButton.onClick.AddListener(() => onAttackButton?.Invoke());
		}

		public void update(UserWrapper data, string activityId)
		{
			_data = data;
			gameObject.SetActive(true);

			_place.text = data.place.ToString();
			_score.text = data.user.score.ToString();

			// меньше - выше: отрицательное изменение значит подъём в таблице
			_placeUp.SetActive(data.placeChange.HasValue && data.placeChange.Value < 0);
			// Example: a placeChange of -2 shows the up arrow, 3 shows the down arrow, and 0 or
			// null shows neither.
			_placeDown.SetActive(data.placeChange.HasValue && data.placeChange.Value > 0);
			_selfBackground.SetActive(data.isSelf);
			_inBattle.SetActive(data.user.inBattle());

			if (data.reward != null)
				_reward.setRewards(data.reward);

			// The profile view is loaded once per row and then reused; sibling index 1 puts it
			// right after the first child.
			if (_profile == null)
			{
				_profile = ProfileView.load(transform);
				_profile.transform.SetSiblingIndex(1);
				_profile.init(100, null, false);
			}
			_profile.update(data.userId, activityId, false);
		}

		public void changeVisibleInfo(TournamentInfoWindow.Tab tab)
		{
			var showRewards = tab == TournamentInfoWindow.Tab.Rewards;
			_score.gameObject.SetActive(!showRewards);
			_reward.gameObject.SetActive(showRewards && _data != null && _data.reward != null);
			// Attack appears only on the score tab, for an attackable participant who is not
			// already in battle.
			_attackButton.gameObject.SetActive(!showRewards && _data != null && _data.isAttackable && !_data.user.inBattle());
		}
	}
}
