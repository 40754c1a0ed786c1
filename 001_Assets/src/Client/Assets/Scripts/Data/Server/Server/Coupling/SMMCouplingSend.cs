namespace Data.Server
{
    using System.Collections.Generic;

    public class SMMCouplingSend : SMBase
    {
        public const string CommandName = "coupling_send";
        public readonly Dictionary<string, object> args;

        public SMMCouplingSend(string key_pair)
            : base(CommandName)
        {
            // The key_pair string goes under "key", forwarded as given.
            args = new Dictionary<string, object> { 
                { "key", key_pair } 
            };
        }
    }
}
