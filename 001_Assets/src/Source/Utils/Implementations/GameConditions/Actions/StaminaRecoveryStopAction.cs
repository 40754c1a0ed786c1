/*
 * Field-less server-side action data keyed "tutor_stamina_recovery_stop".
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("tutor_stamina_recovery_stop", "Server/Stamin Recovery Stop", "")]
	public class StaminaRecoveryStopAction : BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
