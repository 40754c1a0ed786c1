/*
 * Plain record of three public string fields, with no behavior.
 */
namespace GameGUI.TauntMessage
{
	public class TauntMessageTemplate
	{
		public string category;
		public string message_id;
		public string l10n;
	}
}
