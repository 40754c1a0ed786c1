namespace Data.Server
{
    using System.Collections.Generic;

    public class SMMCouplingPrepare : SMBase
    {
        public const string CommandName = "coupling_prepare";
        public readonly Dictionary<string, object> args;

        public SMMCouplingPrepare(List<string> heroes)
            : base(CommandName)
        {
            // ToArray copies the list, so later edits to it do not leak in; a null list throws.
            args = new Dictionary<string, object>
                {
                    {"pair", heroes.ToArray()},
                };
        }

    }
}
