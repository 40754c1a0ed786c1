/*
 * Builds the "payment_check" request, which carries no fields of its own.
 */
namespace Data.Server.Game
{
	public class SMPaymentCheck : SMBase
	{
		public const string CommandName = "payment_check";
		
		public SMPaymentCheck() : base(CommandName) {}
	}
}
