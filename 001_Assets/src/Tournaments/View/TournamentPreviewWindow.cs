/*
 * Fills a tournament preview window from a TournamentWrapper and raises enter or claim requests
 * carrying the tournament id. Call update before updateCollectionWeight. update stores the wrapper
 * and the hero weight range that updateCollectionWeight checks against, and both button handlers
 * read the stored wrapper's id. The status decides what the window shows. Available shows the
 * enter button and a countdown to timeEnd. Finished shows the claim button with the place taken
 * and its reward. PreliminaryEnd shows its own marker.
 */
using System;

using Common;
using Core;

using Data;
using Data.GameObjects.Tournament;

using Game;
using Game.Requirements;

using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Окно турнира, в который игрок ещё не вошёл (вход, награды за места, требование к силе коллекции),
	/// или законченного турнира (занятое место и награда)
	/// </summary>
	public class TournamentPreviewWindow : BulkyWindow, ITournamentPreviewWindow
	{
		private const string LogTag = "TournamentPreviewWindow";

		[SerializeField] private Text _title = null;
		[SerializeField] private Text _duration = null;
		[SerializeField] private Text _weightRequirement = null;
		[SerializeField] private Text _collectionWeight = null;
		[SerializeField] private Text _place = null;
		[SerializeField] private RewardPanel _firstPlaceReward = null;
		[SerializeField] private RewardPanel _placeReward = null;
		[SerializeField] private Button _enterButton = null;
		[SerializeField] private Button _claimButton = null;
		[SerializeField] private GameObject _preliminaryEnd = null;

		private TournamentWrapper _wrapper;
		/// <summary>
		/// Lower and upper total hero weight from the template requirements, or null when there is
		/// no such requirement; an upper bound of 0 means there is no cap.
		/// </summary>
		private int[] _weightRange;

		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		public event Action<string> onEnter;
		public event Action<string> onClaim;

		public Vector3 claimButtonPosition => _claimButton.transform.position;

		protected override void Awake()
		{
			base.Awake();

			// Clears any listeners already on the button so that only this handler raises the
			// event.
			_enterButton.onClick.RemoveAllListeners();
			_enterButton.onClick.AddListener(() =>
			{
				// No event fires until update has given the window a tournament.
				if (_wrapper != null)
					onEnter?.Invoke(_wrapper.id);
			});

			_claimButton.onClick.RemoveAllListeners();
			_claimButton.onClick.AddListener(() =>
			{
				if (_wrapper != null)
					onClaim?.Invoke(_wrapper.id);
			});
		}

		public void update(TournamentWrapper wrapper)
		{
			_wrapper = wrapper;
			_title.text = _localization.instance.localizedOrKey(wrapper.template.title_loc);

			var finished = wrapper.status == TournamentStatus.Finished;
			var available = wrapper.status == TournamentStatus.Available;

			_enterButton.gameObject.SetActive(available);
			_claimButton.gameObject.SetActive(finished);
			_preliminaryEnd.SetActive(wrapper.status == TournamentStatus.PreliminaryEnd);

			updateTimer(wrapper, available);
			updateRewards(wrapper, finished);

			_weightRange = RequirementsHelper.totalHeroWeight(wrapper.template.requirements);
			// Example: range [500, 0] shows "500+", range [500, 900] shows "500 - 900", and no
			// weight requirement leaves the text empty.
			if (_weightRange == null)
				_weightRequirement.text = string.Empty;
			else if (_weightRange[1] == 0)
				_weightRequirement.text = $"{_weightRange[0]}+";
			else
				_weightRequirement.text = $"{_weightRange[0]} - {_weightRange[1]}";
		}

		public void updateCollectionWeight(int collectionWeight)
		{
			_collectionWeight.text = collectionWeight.ToString();

			// сила коллекции вне требований турнира - войти нельзя
			var fits = _weightRange == null ||
			           (collectionWeight >= _weightRange[0] && (_weightRange[1] == 0 || collectionWeight <= _weightRange[1]));
			// Trace: with range [500, 900], a weight of 950 fails the upper bound and is shown in
			// the attention color; with [500, 0], any weight from 500 up fits.
			_collectionWeight.color = fits ? GUIConstant.ColorInfo : GUIConstant.ColorAttention;
			// The enter button is gated only for available tournaments, because update shows it
			// only for that status.
			if (_wrapper != null && _wrapper.status == TournamentStatus.Available)
				_enterButton.interactable = fits;
		}

		private void updateTimer(TournamentWrapper wrapper, bool available)
		{
			if (available)
			{
				// The timer counts down to timeEnd and formats each tick through the localized
				// progress string.
				_guiTimer.instance.createUpdateTimer(
					GUITimerSettings.fromStop(_duration, wrapper.timeEnd).apply(time =>
						string.Format(_localization.instance.localizedOrKey("dialog/pvp_building/progress"),
							TimeFormatter.formatTimeLong(time))));
				_duration.gameObject.SetActive(true);
			}
			else
			{
				// Stops any countdown left from an available tournament shown earlier in this
				// window.
				_guiTimer.instance.tryRemoveTimer(_duration);
				_duration.gameObject.SetActive(false);
			}
		}

		private void updateRewards(TournamentWrapper wrapper, bool finished)
		{
			// награда за первое место - из доступного турнира, для законченного - полученная за занятое место
			var rewards = wrapper.data.available != null ? wrapper.data.available.rewards : null;
			// Rewards are keyed by place, so key 1 holds the first place reward.
			if (rewards != null && rewards.parsed.TryGetValue(1, out var firstPlace))
			{
				_firstPlaceReward.gameObject.SetActive(true);
				_firstPlaceReward.setRewards(firstPlace);
			}
			else
				_firstPlaceReward.gameObject.SetActive(false);

			// Place and reward appear only for finished tournaments; a finished result without
			// rewards still shows the place.
			var result = finished ? wrapper.data.rewards : null;
			_place.gameObject.SetActive(result != null);
			_placeReward.gameObject.SetActive(result != null && result.rewards != null);
			if (result == null)
				return;

			_place.text = result.place.ToString();
			if (result.rewards != null)
				_placeReward.setRewards(result.rewards);
		}
	}
}
