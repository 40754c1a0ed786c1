/*
 * Sends a statistics event with the configured action id through the base sendStat helper and ends
 * at once; the work happens in actionStart rather than Execute.
 */
namespace Game.Quest
{
    [ActionData("send_stat", "Other/Send Stat")]
    public class SendStatActionData : BaseActionData
    {
        [ActionField("Action ID:", 0, 75)] public string actionId;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }


    [Action("send_stat")]
    public class SendStatAction : BaseAction
    {
        public SendStatAction(ILog log) : base(log)
        {
        }


        protected override void actionStart()
        {
            base.actionStart();

            sendStat((_actionData as SendStatActionData).actionId);

            actionEnd();
        }
    }
}
