/*
 * UI action that fades a target object in or out and ends when the fade completes.
 */
using GameGUI.Animations;
using UnityEngine;


namespace Game.Quest
{
	[Action("ui_elem_visible")]
	public class ToggleUIElementVisibleAction : BaseAction
	{
		private IGUIAnimation _guiAnimation;

		public ToggleUIElementVisibleAction(IGUIAnimation guiAnimation, ILog log) : base(log)
		{
			_guiAnimation = guiAnimation;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			var data = actionData as ToggleUIElementVisibleActionData;

			// When the lookup yields no GameObject, Execute returns here without calling actionEnd
			// itself.
			var targetTransform = getTargetOrFinish(data.target) as GameObject;
			if (targetTransform == null)
			{
				return;
			}

			// toVisible chooses fade in or out, and duration sets the time. actionEnd runs from
			// onComplete, so the action ends only after the fade.
			_guiAnimation.fadeObject(new FaderSettings()
			{
				target = targetTransform,
				isFadeIn = data.toVisible,
				time = data.duration,
				onComplete = () =>
				{
					actionEnd();
				}
			});
		}
	}
}
