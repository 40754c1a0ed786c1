/*
 * A skeleton quest action. Its data declares one editor string field, and each override only
 * forwards to BaseAction, so running it behaves exactly as the base does; templateFieldName is
 * never read.
 */
namespace Game.Quest
{
    [ActionData("template", "Template")]
    public class TemplateActionData : BaseActionData
    {
        [ActionField("Template field:", 0, 75)]
        public string templateFieldName;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("template")]
    public class TemplateAction : BaseAction
    {
        public TemplateAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);
        }

        protected override void actionStart()
        {
            base.actionStart();
        }

        protected override void actionEnd()
        {
            base.actionEnd();
        }
    }
}
