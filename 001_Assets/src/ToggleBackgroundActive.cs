/*
 * UI action that enables or disables the Button component on the object named "ClickBackground",
 * then ends at once.
 */
using Common;
using UnityEngine.UI;


namespace Game.Quest
{
	[ActionData("toggle_background_active", "UI/Toggle Background Active")]
	public class ToggleBackgroundActiveData : BaseActionData
	{
		[ActionField("Is Active:")]
		public bool isActive = false;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("toggle_background_active")]
	public class ToggleBackgroundActive : BaseAction<ToggleBackgroundActiveData>
	{
		private const string BackgroudObjectName = "ClickBackground";

		public ToggleBackgroundActive(ILog log) : base(log)
		{ }

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// If the object is not found nothing changes, but actionEnd still runs, so the action
			// completes either way.
			var background = Platform.SceneUtils.objectByNameFromAll(BackgroudObjectName, false);
			if (background != null)
			{
				background.GetComponent<Button>().enabled = data.isActive;
			}

			actionEnd();
		}
	}
}
