/*
 * One row of the quest or achievement list. show binds a QuestWrapper, sets the localized title,
 * and turns the claim button, the completed mark and the optional transport button on or off from
 * the quest's state. The buttons call the onClaim and onTransport delegates that the owning window
 * sets before it calls show.
 */
using System;
using Data;
using Game.Auxiliary;
using Game.Quest;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Quests
{
	// Строка списка квестов/достижений: название, получение награды, переход к месту квеста
	public class QuestItem : MonoBehaviour
	{
		private const string TitleLocFormat = "quest/{0}/name";

		[SerializeField] private Text _title;
		[SerializeField] private Button _claimButton;
		[SerializeField] private Button _transportButton;
		[SerializeField] private GameObject _completedMark;

		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

		public Action<string, Action<RecompenseHelper>> onClaim;
		public Action<string> onTransport;

		public QuestWrapper data { get; private set; }

		private void Awake()
		{
			_claimButton.onClick.AddListener(claim);
			if (_transportButton != null)
			{
				_transportButton.onClick.AddListener(() => onTransport(data.template.id));
			}
		}

		public void show(QuestWrapper quest)
		{
			data = quest;
			_title.text = _localization.instance.localizedOrKey(string.Format(TitleLocFormat, quest.template.id));

			// A quest is active only when it has a quest instance and is neither finished nor
			// complete. For example, a finished quest that is not yet claimed shows the claim
			// button and hides transport.
			bool active = quest.quest != null && !quest.isFinished && !quest.isComplete;
			_claimButton.gameObject.SetActive(quest.isFinished);
			// This is re-enabled on every show because claim disables it and rows get reused for
			// other items.
			_claimButton.interactable = true;
			_completedMark.SetActive(quest.quest != null && quest.isComplete);
			if (_transportButton != null)
			{
				// Transport is shown only for active quests tagged main or side story, and only
				// when a handler is set. AchievementsWindow does not set one.
				_transportButton.gameObject.SetActive(active && onTransport != null &&
					(quest.template.hasTag(QuestTags.story_main) || quest.template.hasTag(QuestTags.story_side)));
			}
		}

		private void claim()
		{
			// The button stays disabled until the next show, so a second tap sends no second
			// claim. On success the callback shows the completed mark.
			_claimButton.interactable = false;
			onClaim(data.template.id, recompense => _completedMark.SetActive(true));
		}
	}
}
