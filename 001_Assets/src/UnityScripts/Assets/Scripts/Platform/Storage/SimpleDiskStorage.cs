/*
 * Binds SimpleStorage to writable storage and exposes it as ISimpleDiskStorage.
 */
namespace Platform.Storage
{
	public class SimpleDiskStorage : SimpleStorage, ISimpleDiskStorage
	{
		public SimpleDiskStorage(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDictionary)
			: base(log, storage, jsonToDictionary)
		{
		}
	}
}
