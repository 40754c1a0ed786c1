/*
 * Declares the data for the client quest action keyed "team_quantity_change": a single integer
 * team quantity, zero by default.
 */
namespace Game.Quest
{
    [ActionDataAttribute("team_quantity_change", "Other/Team Quantity Change", "")]
    public class PreviewTeamQuantityChangeTriggerData : BaseActionData
    {
        [ActionField("Team Quantity:", 0, 75)]
        public int teamQuantity = 0;
        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
