/*
 * Server-side flag action data: the flag id is a string chosen from GlobalFlags, and activate
 * holds the boolean value to set.
 */
namespace Game.Quest
{
	[ActionDataAttribute("flag", "Server/Flag Change", "Change global flag")]
	public class FlagChangeActionData : BaseActionData
	{
		[ActionFieldEnumAttribute(typeof(GlobalFlags)), 
			ActionFieldAttribute("Id:", 0, 50)]
		public string id;
		[ActionFieldAttribute("Flag Value:", 1, 75)]
		public bool activate;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
