/*
 * Forwards a quest step to the event dispatcher as a third-party event and ends at once. A
 * non-empty customEvent wins and goes out as the payload of "custom_thirdparty_events"; otherwise
 * the chosen enum member's name is the event key, sent with no payload.
 */
using Core;
using Data;
using Data.Server.Game;
using GameGUI.ScreenManagement;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Game.Quest
{
    [ActionData("send_event", "Other/Send Thirdparty Event")]
    public class SendThirdpartyEventActionData : BaseActionData
    {
        public enum ThirdpartyEvent
        {
            tutorial_complete,
            intro_complete,
            region_complete
        }

        [ActionField("Event ID:", 0, 75)] public ThirdpartyEvent eventId;
        [ActionField("Custom Event:", 1, 75)] public string customEvent;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("send_event")]
    public class SendThirdpartyEventAction : BaseAction<SendThirdpartyEventActionData>
    {
        IEventDispatcher _eventDispatcher;
        
        public SendThirdpartyEventAction(ILog log, IEventDispatcher eventDispatcher) : base(log)
        {
            _eventDispatcher = eventDispatcher;
        }

        protected override void actionStart()
        {
            base.actionStart();

            // Example: an empty customEvent with eventId region_complete gives
            // executeEvent("region_complete", null), while customEvent "x" gives
            // executeEvent("custom_thirdparty_events", "x") and eventId is ignored.
            if (!string.IsNullOrEmpty(data.customEvent))
            {
                _eventDispatcher.executeEvent("custom_thirdparty_events", data.customEvent);
            }
            else 
            {
                _eventDispatcher.executeEvent(data.eventId.ToString(), null);
            }

            actionEnd();
        }
    }
}
