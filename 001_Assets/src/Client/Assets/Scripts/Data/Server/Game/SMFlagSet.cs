/*
 * Builds the "flag_set" request; key is a string, but value may be any object.
 */
namespace Data.Server.Game
{
	public class SMFlagSet : SMBase
	{
		public const string CommandName = "flag_set";
		
		public string key;
		public object value;
		
		public SMFlagSet(string key, object value)
			: base(CommandName)
		{
			this.key = key;
			this.value = value;
		}
	}
}
