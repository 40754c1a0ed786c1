/*
 * Builds the "dictionary_update" request naming a target, a key and a value.
 */
namespace Data.Server.Game
{
    public class SMDictionaryUpdate : SMBase
    {
		public const string CommandName = "dictionary_update";

		public string target;
        public string key;
		public string value;

        /// <summary>
        /// Leaves target, key and value null.
        /// </summary>
        public SMDictionaryUpdate()
            : base(CommandName) { }

        /// <summary>
        /// When target is left out it is "mission".
        /// </summary>
        public SMDictionaryUpdate(string key, string value, string target = "mission")
            : base(CommandName) {
			this.target = target;
            this.key = key;
			this.value = value;
        }
    }
}
