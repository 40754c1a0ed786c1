/*
 * Declares the "resume_battle" quest action, which runs on the client side.
 */
namespace Game.Quest
{
    [ActionData("resume_battle", "Battle/Resume Battle")]
    public class ResumeBattleActionData : BaseActionData
    {
        public override QuestActionType actionType => QuestActionType.client;
    }
}
