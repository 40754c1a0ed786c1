/*
 * Client-side data for the close-all-dialogs trigger: onlyIfOpened makes the trigger check
 * immediately at Execute, and autoEnd, true by default, is returned as isActionAutoEnd.
 */
namespace Game.Quest
{
	[ActionDataAttribute("close_all_dialogs_trigger", "UI/Trigger/Close All Dialogs Trigger", "")]
	public class AllDialogsClosedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Only if opened:", 0, 75)]
		public bool onlyIfOpened;
		[ActionFieldAttribute("Auto end:", 1, 75)]
		public bool autoEnd = true;
		
		public override bool isActionAutoEnd {
			get { return autoEnd; }
		}
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
