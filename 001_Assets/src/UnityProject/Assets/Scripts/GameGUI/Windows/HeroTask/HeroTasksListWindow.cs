/*
 * A dialog that lists hero tasks in a model sorted by completion, skippability, running state and
 * id. It shows a message when the list is empty. Each bound item receives this window's prepare,
 * claim and skip handlers, and completed tasks play their reward animation.
 */
using System.Collections.Generic;
using Common;
using GameGUI.ListView;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Widgets;

namespace GameGUI.Windows.HeroTask {
    public class HeroTasksListWindow : GUIDialog, IHeroTasksList {

        [SerializeField] private ItemsListView _tasksList;
        [SerializeField] private Text _noTasksMessage;

        private readonly ItemsListViewEventModel<HeroTaskWrapper> _tasksListModel = new ItemsListViewEventModel<HeroTaskWrapper>();
        public event System.Action<HeroTaskItem> onPrepare;
        public event System.Action<HeroTaskItem> onClaim;
        public event System.Action<HeroTaskItem> onSkipProgress;

        protected override void Awake() {
            base.Awake();

            // The comparator is installed in Awake, before the model is bound to the list in
            // Start.
            _tasksListModel.sort(compareCompletedProgressAndId);
        }

        protected override void Start() {
            base.Start();

            _tasksList.onSetData += (dataObj, go) => {
                var data = (HeroTaskWrapper)dataObj;
                var portrait = go.GetComponent<HeroTaskItem>();
                // Assigning an event's delegate copies its current invocation list, so handlers
                // subscribed after an item is bound never reach that item.
                portrait.onPrepare = onPrepare;
                portrait.onClaim = onClaim;
                portrait.onSkipProgress = onSkipProgress;

                portrait.show(data);
                if(data.completed) {
                    portrait.animateReward(data.bonusRewardsReceived);
                }
            };
            // When a reused item switches from one completed task to another, it is left
            // untouched, so the reward animation is not replayed.
            _tasksList.onResetData += (from, to, go) => {
                var fromData = (HeroTaskWrapper)from;
                var toData = (HeroTaskWrapper)to;
                var pages = go.GetComponent<HeroTaskItem>();
                if(fromData.completed && toData.completed){
                    return;
                }
                pages.show(toData);
                if (toData.completed) pages.animateReward(toData.bonusRewardsReceived);
            };

            _tasksList.viewModel = _tasksListModel;
        }

        public void replace(List<HeroTaskWrapper> list) {

            // Entries are matched by task id, so a wrapper with an existing id counts as the same
            // entry.
            _tasksListModel.replace(list, (data1, data2) => data1.id == data2.id);

            _noTasksMessage.gameObject.SetActive(_tasksListModel.count == 0);
        }

        public void remove(HeroTaskWrapper data) {
            _tasksListModel.remove(data);
            _tasksListModel.refresh(false);
            _noTasksMessage.gameObject.SetActive(_tasksListModel.count == 0);
        }

        /// <summary>
        /// A bool compares false before true. Completed tasks come first, then skippable ones, then
        /// tasks that are not running before running ones, and finally ids in culture-sensitive
        /// string order. For example, a completed task sorts above a running one whatever their
        /// ids.
        /// </summary>
        static int compareCompletedProgressAndId(HeroTaskWrapper data1, HeroTaskWrapper data2) {
            int completedCompareResult = data2.completed.CompareTo(data1.completed);
            if (completedCompareResult != 0) return completedCompareResult;

            int skipableComparerResult = data2.data.is_skippable.CompareTo(data1.data.is_skippable);
            if (skipableComparerResult != 0) return skipableComparerResult;

            int runningComparerResult = data1.running.CompareTo(data2.running);
            if (runningComparerResult != 0) return runningComparerResult;

            return data1.id.CompareTo(data2.id);
        }
    }
}
