/*
 * Waits for a "dialog_closed" event whose payload equals data.dialogId. With onlyIfOpened, it ends
 * at once when no window is open or the open window has another name.
 */
using GameGUI;

namespace Game.Quest
{
	/// <summary>
	/// Ждет закрытия диалога dialogId (событие "dialog_closed");
	/// onlyIfOpened - если диалог сейчас не открыт, ждать нечего
	/// </summary>
	[ActionAttribute("close_dialog_trigger")]
	public class DialogClosedTrigger : BaseTrigger
	{
		private IGUIManager _guiManager;

		public DialogClosedTrigger(ILog log,
		                           Core.IEventDispatcher eventDispatcher,
		                           IGUIManager guiManager) : base(log, eventDispatcher)
		{
			_guiManager = guiManager;
		}

		private DialogClosedTriggerData data
		{
			get { return (DialogClosedTriggerData)_actionData; }
		}

		protected override string triggerName
		{
			get { return "dialog_closed"; }
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// Runs after base.Execute, so the listener is already attached and actionEnd detaches
			// it through shutdownActions.
			if (data.onlyIfOpened && (_guiManager.currentWindow == null || _guiManager.currentWindow.name != data.dialogId))
				actionEnd();
		}

		protected override void eventExecuted(object dialogName)
		{
			// A payload that is not a string becomes null here and matches only a null dialogId.
			if (dialogName as string == data.dialogId)
				base.eventExecuted(dialogName);
		}
	}
}
