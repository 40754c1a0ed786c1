/*
 * Shows one hero task row and passes each button press back with the item itself, so a list owner
 * can read data and requirementModel from it. show rebuilds the requirement model from the task
 * team and chooses the time display and visible buttons from the wrapper state. animateReward
 * plays the reward animation afterwards.
 */
using System;
using Data.GameObjects;
using GameGUI.ListView;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.HeroTask
{
	// Строка задания героев в списке: название, описание, требования, время, кнопки подготовки, пропуска и награды
	public class HeroTaskItem : MonoBehaviour
	{
		private const string RewardTrigger = "reward";
		private const string BonusRewardTrigger = "bonus_reward";

		[SerializeField] private Text _title;
		[SerializeField] private Text _description;
		[SerializeField] private Text _weight;
		[SerializeField] private Text _time;
		[SerializeField] private Text _skipCost;
		[SerializeField] private Button _prepareButton;
		[SerializeField] private Button _claimButton;
		[SerializeField] private Button _skipButton;
		[SerializeField] private GameObject _bonusReceived;
		[SerializeField] private Animator _animator;

		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

		public Action<HeroTaskItem> onPrepare;
		public Action<HeroTaskItem> onClaim;
		public Action<HeroTaskItem> onSkipProgress;

		public HeroTaskWrapper data { get; private set; }

		// требования задания к героям (для окна подготовки)
		public ItemsListViewModel<HeroRequirement> requirementModel { get; private set; }

		public Vector3 claimButtonPosition { get { return _claimButton.transform.position; } }

		void Awake()
		{
			_prepareButton.onClick.AddListener(() => invoke(onPrepare));
			_claimButton.onClick.AddListener(() => invoke(onClaim));
			_skipButton.onClick.AddListener(() => invoke(onSkipProgress));
		}

		public void show(HeroTaskWrapper wrapper)
		{
			data = wrapper;
			var task = wrapper.data;

			// A new model is built on each show, so any holder of the previous model keeps the old
			// requirements.
			requirementModel = new ItemsListViewModel<HeroRequirement>(task.team);

			_title.text = task.l10n != null ? task.l10n.title : task.ident;
			_description.text = task.l10n != null ? task.l10n.description : string.Empty;
			_weight.text = GUIUtils.formatNumber(Mathf.RoundToInt(task.req_weight));

			// The old timer is removed first because the item can be reused for another task, and
			// a countdown left running would overwrite the text.
			_guiTimer.instance.tryRemoveTimer(_time);
			if (wrapper.running)
			{
				_guiTimer.instance.createUpdateTimer(GUITimerSettings.fromStop(_time, task.ending_at));
			}
			else
			{
				// Example: a duration of 5400 seconds shows as 01:30:00.
				_time.text = TimeSpan.FromSeconds(task.duration).ToString(@"hh\:mm\:ss");
			}

			// Prepare shows for open tasks, claim for completed ones, and skip only while a task
			// is running and skippable.
			_prepareButton.gameObject.SetActive(task.status == HeroTaskData.Status.open);
			_claimButton.gameObject.SetActive(wrapper.completed);
			_skipButton.gameObject.SetActive(wrapper.running && task.is_skippable);
			// The skip cost rounds up, so 12.1 shows as 13.
			_skipCost.text = GUIUtils.formatNumber(Mathf.CeilToInt(task.skip_cost));
			// The bonus mark is hidden on each show and turned on only by animateReward.
			_bonusReceived.SetActive(false);
		}

		// задание выполнено: награда, и бонусная, если получена
		public void animateReward(bool bonusReceived)
		{
			_bonusReceived.SetActive(bonusReceived);
			_animator.SetTrigger(bonusReceived ? BonusRewardTrigger : RewardTrigger);
		}

		private void invoke(Action<HeroTaskItem> action)
		{
			// Callbacks that were never set are ignored.
			if (action != null)
			{
				action(this);
			}
		}
	}
}
