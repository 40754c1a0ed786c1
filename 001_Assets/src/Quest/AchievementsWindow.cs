/*
 * Shows achievements in a list view backed by an event model, with one QuestItem per row. A claim
 * tap on any row goes out through onClaimRewards to the presenter. replace swaps the model's
 * contents and then refreshes the list.
 */
using System;
using System.Collections.Generic;
using Game.Auxiliary;
using Game.Quest;
using GameGUI.ListView;
using UnityEngine;

namespace GameGUI.Windows.Quests
{
	public class AchievementsWindow : GUIDialog, IAchievementsView
	{
		[SerializeField] private ItemsListView _achievementsList;

		private readonly ItemsListViewEventModel<QuestWrapper> _achievementsListModel = new ItemsListViewEventModel<QuestWrapper>();

		public event Action<string, Action<RecompenseHelper>> onClaimRewards;

		protected override void Start()
		{
			base.Start();

			// onSetData fills a new row and onResetData reuses a row for a different item, so both
			// have to rebind the row and its claim callback.
			_achievementsList.onSetData += (dataObj, go) => showItem(go, (QuestWrapper)dataObj);
			_achievementsList.onResetData += (from, to, go) => showItem(go, (QuestWrapper)to);
			_achievementsList.viewModel = _achievementsListModel;
		}

		private void showItem(GameObject go, QuestWrapper data)
		{
			var item = go.GetComponent<QuestItem>();
			item.onClaim = (id, onDone) => onClaimRewards(id, onDone);
			item.show(data);
		}

		public void replace(List<QuestWrapper> data)
		{
			// Two entries count as the same item when their template ids are equal.
			_achievementsListModel.replace(data, (data1, data2) => data1.template.id == data2.template.id);
			_achievementsListModel.refresh(false);
		}
	}
}
