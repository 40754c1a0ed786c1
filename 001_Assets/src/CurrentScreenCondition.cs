/*
 * Quest condition that passes when the current GUI screen's name equals the configured screen
 * name.
 */
using Common;
using System;
using UnityEngine;

namespace Game.Quest
{
	[ActionData("current_screen_condition", "Conditions/Current Screen Condition")]
	public class CurrentScreenConditionData : BaseConditionData
	{
		[ActionField("Screen Name:")]
		public string screenName;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("current_screen_condition")]
	public class CurrentScreenCondition : BaseCondition
	{
		private GameGUI.IGUIManager _guiManager;

		public CurrentScreenCondition(ILog log, GameGUI.IGUIManager guiManager) : base(log)
		{
			_guiManager = guiManager;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// With no current screen the result is false, even when screenName is empty.
			actionEnd(_guiManager.currentScreen != null && 
				_guiManager.currentScreen.name == (actionData as CurrentScreenConditionData).screenName);
		}
	}
}
