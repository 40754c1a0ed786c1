/*
 * Quest trigger that ends when a GUI screen matching the configured name part is ready. Execute
 * first checks whether the current screen already matches by path root and is ready, and ends at
 * once if so. Otherwise it relies on the base trigger, whose events pass through eventExecuted,
 * which filters screen names by substring.
 */
using System;
using Core;
using GameGUI;
using Platform;

namespace Game.Quest
{
    [ActionDataAttribute("open_screen_trigger", "UI/Trigger/Open Screen Trigger", "")]
    public class ScreenOpenedTriggerData : BaseActionData
    {
        [ActionField("Screen name part:", 0, 75)]
        public string screenId;
        [ActionField("Auto end", 1, 75)]
        public bool isAutoEnd = true;
        [ActionField("Strong wait for open:", 2, 75)]
        public bool isStrongWait = false;

        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }

        public override bool isActionAutoEnd
        {
            get { return isAutoEnd; }
        }
    }

    [Action("open_screen_trigger")]
    public class ScreenOpenedTrigger : BaseTrigger
    {
        private IGUIManager _guiManager;

        public ScreenOpenedTrigger(ILog log, IEventDispatcher eventDispatcher, IGUIManager guiManager)
            : base(log, eventDispatcher)
        {
            _guiManager = guiManager;
        }

        protected override string triggerName
        {
            get { return "screen_ready"; }
        }

        override public void Execute(object actionData)
        {
            ScreenOpenedTriggerData data = actionData as ScreenOpenedTriggerData;
            // Strong wait skips the current-screen check, so a screen that is already open does
            // not count; only a later event can end the action.
            if (data.isStrongWait)
            {
                base.Execute(actionData);
                return;
            }
            else if (SceneUtils.isRootOfPath(_guiManager.currentScreen, data.screenId) && _guiManager.currentScreen.isReady)
            {
                // Without auto end, the base trigger setup still runs before actionEnd is called.
                if (!data.isAutoEnd)
                {
                    base.Execute(actionData);
                }
                actionEnd();
            }
            else
            {
                base.Execute(actionData);
            }
            
        }

        protected override void eventExecuted(object obj)
        {
            ScreenOpenedTriggerData data = _actionData as ScreenOpenedTriggerData;
            string screenName = obj as string;
            // This is a substring match: a screenId of "shop" accepts any screen name containing
            // "shop", and all other names are ignored.
            if (screenName.Contains(data.screenId))
                base.eventExecuted(obj);
        }
    }
}
