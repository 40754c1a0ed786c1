/*
 * Trigger that ends when the GUI manager's current window is named data.dialogId, either at once
 * in Execute or on a "dialog_ready" event carrying that name. While the matched dialog stays open
 * the listener is removed and _targetOpened is set, so further ready events are ignored; the
 * dialog's onClosing re-adds the listener and clears the flag.
 */
using GameGUI;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionAttribute("open_dialog_trigger")]
	public class DialogOpenedTrigger : BaseTrigger
	{
		private IGUIManager _guiManager;
		private bool _targetOpened = false;

		public DialogOpenedTrigger(ILog log, 
		                           Core.IEventDispatcher eventDispatcher,
		                           IGUIManager guiManager) : base(log, eventDispatcher)
		{
			_guiManager = guiManager;
		}

		private DialogOpenedTriggerData data
		{
			get { return ((DialogOpenedTriggerData)_actionData); }
		}

		protected override string triggerName {
			get { return "dialog_ready"; }
		}

		public override void Execute(object actionData)
		{
			_actionData = actionData;
			var target = getTarget();
			if (target != null)
			{
				// With auto-end off, base.Execute is also called before ending, which the auto-end
				// case skips.
				if (!data.isActionAutoEnd)
					base.Execute(actionData);
				actionEnd(target);
			}
			else
				base.Execute(actionData);
		}

		protected override void eventExecuted(object dialogName)
		{
			// The payload is cast to string, so a non-string payload throws here.
			if ((string)dialogName == data.dialogId)
			{
				var target = getTarget();
				if (target != null)
				{
					actionEnd(target);
					if (!_targetOpened)
					{
						target.onClosing += dlg =>
						{
							_eventDispatcher.addEventListener(triggerName, eventExecuted);
							_targetOpened = false;
						};
						_eventDispatcher.removeEventListener(triggerName, eventExecuted);
						_targetOpened = true;
					}
				}
			}
		}

		private IGUIDialog getTarget()
		{
			if (_guiManager.currentWindow != null && _guiManager.currentWindow.name == data.dialogId)
				return _guiManager.currentWindow;
			else
				return null;
		}
		private void actionEnd(IGUIView dialog)
		{
			// With waitReady set, ending goes through the dialog's ifOrOnReadyOnce; otherwise it
			// ends immediately.
			if (data.waitReady)
				dialog.ifOrOnReadyOnce(actionEnd);
			else
				actionEnd();
		}
	}
}
