/*
 * Asks the current region screen to interact with the object id from quest data, and ends the
 * action whether or not that was possible.
 */
using Core;
using System;
using UnityEngine;
using Game;
using GameGUI;

namespace Game.Quest
{
    [ActionData("interact_with_object", "Other/Interact With Object")]
    public class InteractWithObjectActionData : BaseActionData
    {
        [ActionField("Mission Id:")]
        public string missionId;

        [ActionField("Object Id:", 1)]
        public string objectId;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("interact_with_object")]
    public class InteractWithObjectAction : BaseAction<InteractWithObjectActionData>
    {
        private readonly IGUIManager _guiManager;

        public InteractWithObjectAction(ILog log, IGUIManager guiManager) : base(log)
        {
            _guiManager = guiManager;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            // Only a RegionScreen can interact. Any other screen type yields null from the cast
            // and is logged as an error instead.
            RegionScreen currentRegion = _guiManager.currentScreen as RegionScreen;
            if(currentRegion != null)
            {
                currentRegion.interact(data.objectId);
            }
            else
            {
                _log.LogError(SubTag, "current screen is not a region, can't interact!");
            }

            actionEnd();
        }
    }
}
