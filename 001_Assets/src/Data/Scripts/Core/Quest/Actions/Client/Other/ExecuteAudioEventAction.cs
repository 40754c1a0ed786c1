/*
 * Fires a music audio event named in quest data two frames after the action runs, while the action
 * itself ends immediately.
 */
using Core;
using System;
using UnityEngine;
using Data;
using Data.GameObjects;
using Game;
using System.Collections;

namespace Game.Quest
{
    [ActionData("execute_audio_event", "Other/Execute Audio Event")]
    public class ExecuteAudioEventActionData : BaseActionData
    {
        [ActionField("Event:")]
        public string audioGroupEvent;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("execute_audio_event")]
    public class ExecuteAudioEventAction : BaseAction<ExecuteAudioEventActionData>
    {
        public ExecuteAudioEventAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            // The coroutine is started through the home thread helper taken from the IoC
            // container, and actionEnd follows without waiting for it.
            TheGame.ioc.getClass<IHomeThreadHelper>().executeCoroutine(executeEvent());
            actionEnd();
        }

        private IEnumerator executeEvent()
        {
            // The two yields delay the event by two frames.
            yield return null;
            yield return null;
            AudioHelper.fireAudioEvent(data.audioGroupEvent, AudioHelper.AudioEventType.MusicEvent);
        }
    }
}
