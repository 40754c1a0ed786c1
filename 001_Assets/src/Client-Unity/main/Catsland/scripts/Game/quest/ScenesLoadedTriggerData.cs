/*
 * Declares data for the client quest trigger keyed "scenes_loaded_trigger"; it adds no fields of
 * its own.
 */
namespace Game.Quest
{
    [ActionDataAttribute("scenes_loaded_trigger", "UI/Trigger/Scenes Loaded Trigger", "")]
    public class ScenesLoadedTriggerData : BaseActionData
    {
        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
