/*
 * Client-side data keyed "portrait_interaction" holding a ClickType, imported statically from
 * GameGUI.ListView.ItemsListView, as the interaction kind.
 */
using System;
using GameGUI;
using static GameGUI.ListView.ItemsListView;

namespace Game.Quest
{
	[ActionDataAttribute("portrait_interaction", "UI/Trigger/Portrait Interaction Trigger", "")]
	public class HeroPortraitInteractTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Interact Type:", 0, 75)]
		public ClickType interactType;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
