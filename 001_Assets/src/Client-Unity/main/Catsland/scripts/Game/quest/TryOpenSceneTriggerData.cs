/*
 * Declares data for the client quest trigger keyed "try_open_scene_trigger", holding the name of
 * the scene it refers to.
 */
namespace Game.Quest
{
    [ActionDataAttribute("try_open_scene_trigger", "Other/Try Open Scene Trigger", "")]
    public class TryOpenSceneTriggerData : BaseActionData
    {
        [ActionField("Scene name:", 0, 75)]
        public string sceneName;

        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
