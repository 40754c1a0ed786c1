/*
 * Template library for taunt messages that passes custom_messages.json to its base as the file
 * read through disk storage.
 */
using Game;
using Platform.Storage;

namespace GameGUI.TauntMessage
{
	public class TauntMessageLibrary : SimpleLibrary<TauntMessageTemplate>
	{
		private const string TemplatesFilePath = "custom_messages.json";
		
		public TauntMessageLibrary(ILog log, ISimpleDiskStorage simpleStorage) :
			base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
