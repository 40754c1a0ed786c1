/*
 * Declares data for the client quest trigger keyed "sequence_end_trigger"; it adds no fields of
 * its own.
 */
namespace Game.Quest
{
    [ActionDataAttribute("sequence_end_trigger", "Other/Sequence End Trigger", "")]
    public class SequenceEndTriggerData : BaseActionData
    {
        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
