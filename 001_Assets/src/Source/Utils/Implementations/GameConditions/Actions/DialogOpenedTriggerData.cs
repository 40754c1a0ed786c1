/*
 * Client-side data for the open-dialog trigger: dialogId is matched against the current window's
 * name, waitReady (true by default) defers ending until the dialog is ready, and isAutoEnd (true
 * by default) backs isActionAutoEnd.
 */
namespace Game.Quest
{
	[ActionDataAttribute("open_dialog_trigger", "UI/Trigger/Open Dialog Trigger", "")]
	public class DialogOpenedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Dialog Id:", 0, 75)]
		public string dialogId;
		[ActionFieldAttribute("Pre-show:", 1, 75)]
		public bool preshow;
		[ActionFieldAttribute("Wait ready:", 2, 75)]
		public bool waitReady = true;
		[ActionFieldAttribute("Auto end", 3, 75)]
		public bool isAutoEnd = true;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
		public override bool isActionAutoEnd
		{
			get { return isAutoEnd; }
		}
	}
}
