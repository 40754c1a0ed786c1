/*
 * Action that resolves the data's target through getTargetOrFinish, requires a Button on it, and
 * hands actionEnd to an AddButtonListener added to that object, which actionEnd removes again.
 */
using UnityEngine;
using UnityEngine.UI;
using GameGUI;
using Platform;

namespace Game.Quest
{
	[ActionAttribute("interact_with_ui_trigger")]
	public class InteractWithUITrigger : BaseAction
	{
		private GameObject _target;
		
		public InteractWithUITrigger(ILog log) : base(log)
		{
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);
			var data = _actionData as InteractWithUITriggerData;

			_target = getTargetOrFinish(data.target) as GameObject;
			if (_target == null)
				return;
			
			var btn = _target.GetComponent<Button>();
			
			if (btn == null)
			{
				_log.LogError(LogTag, "element has no Button component");
				actionEnd();
				return;
			}
			
			// RemoveAllListeners clears only listeners added at runtime, not those saved in the
			// inspector.
			if(data.isRemoveListeners)
				btn.onClick.RemoveAllListeners();
			
			_target.AddComponent<AddButtonListener>().init(btn, actionEnd);
		}
		
		protected override void actionEnd()
		{
			if (_target)
				_target.removeComponent<AddButtonListener> ();

			base.actionEnd();
		}
	}
}
