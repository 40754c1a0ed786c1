/*
 * Client-side data for the recovery trigger; heroesCount 0 waits for no recovering heroes,
 * otherwise it is a minimum.
 */
namespace Game.Quest
{
	[ActionDataAttribute("heroes_recovery_trigger", "Other/Heroes Recovery Trigger", "")]
	public class HeroesRecoveryTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Heroes Count:", 0, 75)]
		public int heroesCount;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
