/*
 * Trigger sharing the key "close_all_dialogs_trigger" with AllDialogsClosedTriggerData; it listens
 * under "dialog_closed" and passes an event on only when the GUI manager has no current window and
 * an empty window stack.
 */
using UnityEngine;
using GameGUI;

namespace Game.Quest
{
	[ActionAttribute("close_all_dialogs_trigger")]
	public class AllDialogsClosedTrigger : BaseTrigger
	{
		private IGUIManager _guiManager;
		
		public AllDialogsClosedTrigger(ILog log,
		                               Core.IEventDispatcher eventDispatcher,
		                               IGUIManager guiManager) : base(log, eventDispatcher)
		{
			_guiManager = guiManager;
		}
		
		protected override string triggerName {
			get { return "dialog_closed"; }
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);
			_actionData = actionData;
			var data = (_actionData as AllDialogsClosedTriggerData);
			// With onlyIfOpened set, the closed-state check runs at once, so the trigger can fire
			// without waiting for an event.
			if (data.onlyIfOpened)
				eventExecuted(null);
		}

		protected override void eventExecuted(object obj)
		{
			if (isAllDialogsClosed())
				base.eventExecuted(obj);
		}
		
		private bool isAllDialogsClosed()
		{
			return (_guiManager.currentWindow == null && _guiManager.currentWindowStackSize == 0);
		}
	}
}
