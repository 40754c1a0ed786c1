/*
 * Binds SimpleStorage to a plain IStorage and exposes it as ISimpleResourcesStorage.
 */
namespace Platform.Storage
{
	public class SimpleResourcesStorage : SimpleStorage, ISimpleResourcesStorage
	{
		public SimpleResourcesStorage(ILog log, IStorage storage, IJsonToDictionary jsonToDictionary)
			: base(log, storage, jsonToDictionary)
		{
		}
	}
}
