/*
 * Client-side data naming, by string, the object whose interaction ends the interact-with-object
 * trigger.
 */
using System;

namespace Game.Quest
{
	[ActionDataAttribute("interact_with_object_trigger", "Other/Interact With Object Trigger", "")]
	public class InteractWithObjectTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Object Name:", 0, 75)]
		public string objectName;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
