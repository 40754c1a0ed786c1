/*
 * Daily quests window: a list of QuestItem rows backed by an event model, a reset button with its
 * premium cost, a progress slider and an empty-list message. Claim and transport taps on rows and
 * the reset button are raised as events for the presenter. The presenter in turn sets the button's
 * visibility, the cost, the list and the progress.
 */
using System;
using System.Collections.Generic;
using Game.Auxiliary;
using Game.Quest;
using GameGUI.ListView;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Quests
{
	public class QuestsWindow : GUIDialog, IQuestsView
	{
		[SerializeField] private ItemsListView _questsList;
		[SerializeField] private Button _resetButton;
		[SerializeField] private Text _resetCost;
		[SerializeField] private Slider _progressBar;
		[SerializeField] private Text _noQuestsMessage;

		private readonly ItemsListViewEventModel<QuestWrapper> _questsListModel = new ItemsListViewEventModel<QuestWrapper>();

		public event Action onResetQuests;
		public event Action<string> onTransportByQuest;
		public event Action<string, Action<RecompenseHelper>> onClaimRewards;

		public bool questsResetButtonVisible
		{
			// Visibility is read from the button's own active flag, so it reflects whatever last
			// set it.
			get { return _resetButton.gameObject.activeSelf; }
			set { _resetButton.gameObject.SetActive(value); }
		}

		public RecompenseHelper resetQuestsCost
		{
			// Only the premium amount of the cost is displayed. Any other currency in the value is
			// ignored.
			set { _resetCost.text = value.premium.ToString(); }
		}

		protected override void Awake()
		{
			base.Awake();

			_resetButton.onClick.AddListener(() => onResetQuests());
		}

		protected override void Start()
		{
			base.Start();

			_questsList.onSetData += (dataObj, go) => showItem(go, (QuestWrapper)dataObj);
			// A reused row is rebound the same way as a new one, which also resets its claim and
			// transport callbacks.
			_questsList.onResetData += (from, to, go) => showItem(go, (QuestWrapper)to);
			_questsList.viewModel = _questsListModel;
		}

		private void showItem(GameObject go, QuestWrapper data)
		{
			var item = go.GetComponent<QuestItem>();
			item.onClaim = (id, onDone) => onClaimRewards(id, onDone);
			item.onTransport = id => onTransportByQuest(id);
			item.show(data);
		}

		public void progress(QuestWrapper progressQuest, float progress)
		{
			// The slider shows the fraction exactly as given.
			_progressBar.value = progress;
		}

		public void replace(List<QuestWrapper> data)
		{
			_questsListModel.replace(data, (data1, data2) => data1.template.id == data2.template.id);
			_questsListModel.refresh(false);
			// This is checked after the replace, so the message appears exactly when the new data
			// leaves the list empty.
			_noQuestsMessage.gameObject.SetActive(_questsListModel.count == 0);
		}
	}
}
