/*
 * Builds the "service_set_partner" request carrying the partner string.
 */
namespace Data.Server.Game
{
    public class SMPartnerSet : SMBase
    {
        public const string CommandName = "service_set_partner";

        public string partner;

        public SMPartnerSet(string partner) : base(CommandName)
        {
            this.partner = partner;
        }
    }
}
