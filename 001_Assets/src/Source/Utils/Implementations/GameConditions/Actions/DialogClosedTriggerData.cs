/*
 * Client-side data for the close-dialog trigger: the dialog id to watch, an onlyIfOpened flag, and
 * autoEnd, true by default, which isActionAutoEnd returns.
 */
using GameGUI;

namespace Game.Quest
{
	[ActionDataAttribute("close_dialog_trigger", "UI/Trigger/Close Dialog Trigger", "")]
	public class DialogClosedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Dialog Id:", 0, 75)]
		public string dialogId;
		[ActionFieldAttribute("Only if opened:", 1, 75)]
		public bool onlyIfOpened;
		[ActionFieldAttribute("Auto end:", 2, 75)]
		public bool autoEnd = true;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
		public override bool isActionAutoEnd
		{
			get { return autoEnd; }
		}
	}
}
