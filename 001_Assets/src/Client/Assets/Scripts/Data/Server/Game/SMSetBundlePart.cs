/*
 * Builds the "set_bundle_part" request; part stays null with the parameterless constructor.
 */
namespace Data.Server.Game
{
    public class SMSetBundlePart : SMBase
    {
        public const string CommandName = "set_bundle_part";

        public string part;

        public SMSetBundlePart() : base(CommandName)
        {
        }

        public SMSetBundlePart(string bundlePart) : base(CommandName)
        {
            part = bundlePart;
        }
    }
}
