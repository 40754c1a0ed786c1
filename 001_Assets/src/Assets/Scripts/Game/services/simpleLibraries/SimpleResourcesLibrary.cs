/*
 * Binds the generic library base to resources-backed storage, only passing the constructor
 * arguments through.
 */
using Platform.Storage;

namespace Game
{
	public class SimpleResourcesLibrary<T> : SimpleLibrary<T>, ISimpleResourcesLibrary<T>
		where T : class
	{
		public SimpleResourcesLibrary(ILog log, ISimpleResourcesStorage simpleStorage, string libraryFilePath):
			base(log, simpleStorage, libraryFilePath)
		{
		}
	}

}
