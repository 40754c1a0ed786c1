/*
 * Server-side action data keyed "inventory_swap" that names one inventory item by what_id and a
 * second by to_id.
 */
using Data.GameObjects;
using UnityEngine;

namespace Game.Quest
{
	[ActionDataAttribute("inventory_swap", "Server/Swap One Inventory Item", "")]
	public class SwapInventoryItemActionData: BaseActionData
	{
		[ActionFieldAttribute("What:", 0, 75)]
		public string what_id;
		[ActionFieldAttribute("To:", 1, 75)]
		public string to_id;
		
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
