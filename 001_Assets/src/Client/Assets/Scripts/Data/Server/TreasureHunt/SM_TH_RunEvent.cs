namespace Data.Server.TreasureHunt
{
    public class SM_TH_RunEvent : SMBase
    {
        public const string CommandName = "treasure_hunt_run";

        public string ident;

        public SM_TH_RunEvent(string id)
            : base(CommandName)
        {
            // The id parameter is stored under the field name ident.
            ident = id;
        }
    }
}
