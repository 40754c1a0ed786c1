/*
 * Pauses the quest for a configured number of seconds by scheduling the call to actionEnd through
 * the scheduler.
 */
using Core;
using System;
using Game.Battle;
using UnityEngine;
using Firebase.Analytics;

namespace Game.Quest
{
    [ActionData("delay", "Other/Delay")]
    public class DelayActionData : BaseActionData
    {
        [ActionField("Delay:")]
        public float delayTime;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("delay")]
    public class DelayAction : BaseAction
    {
        private IScheduler _scheduler;

        public DelayAction(ILog log, IScheduler scheduler) : base(log)
        {
            _scheduler = scheduler;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            DelayActionData data = actionData as DelayActionData;

            // Seconds are converted to whole milliseconds with truncation: 1.5 becomes 1500, and
            // 0.0009 becomes 0.
            _scheduler.schedule((int) (data.delayTime * 1000), onScheduleComplete, null);
        }

        private void onScheduleComplete(object obj)
        {
            actionEnd();
        }
    }
}
