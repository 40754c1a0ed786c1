/*
 * Quest condition that compares the currently open dialog window with a configured dialog name.
 */
using Common;
using System;
using UnityEngine;

namespace Game.Quest
{
	[ActionData("current_dialog_condition", "Conditions/Current Dialog Condition")]
	public class CurrentDialogConditionData : BaseConditionData
	{
		[ActionField("Dialog Name:")]
		public string dialogName;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("current_dialog_condition")]
	public class CurrentDialogCondition : BaseCondition
	{
		private GameGUI.IGUIManager _guiManager;
		
		public CurrentDialogCondition(ILog log, GameGUI.IGUIManager guiManager) : base(log)
		{
			_guiManager = guiManager;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			var dialogName = (actionData as CurrentDialogConditionData).dialogName;
			
			// Passes when no window is open and dialogName is null or empty, or when the open
			// window's name equals dialogName. An empty name with a window open fails.
			actionEnd(_guiManager.currentWindow == null && string.IsNullOrEmpty(dialogName) || 
				_guiManager.currentWindow != null && _guiManager.currentWindow.name == dialogName);
		}
	}
}
