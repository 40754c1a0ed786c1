/*
 * Subscription templates carry rewards, a product id and a period. SubscriptionLibrary loads them
 * from subscriptions.json, and the initializer registers it in the IoC container as
 * ISimpleLibrary<Subscription>, where the store model looks them up by product id.
 */
using Game.Auxiliary;
using Core;

namespace Game.Store
{
    public class Subscription
    {
        public RecompenseHelper rewards;
        public string product_id;
        public int period;
    }

    public class SubscriptionLibraryServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<ISimpleLibrary<Subscription>, SubscriptionLibrary>();
        }
    }

    public class SubscriptionLibrary : SimpleLibrary<Subscription>
    {
        private const string TemplatesFilePath = "subscriptions.json";

        public SubscriptionLibrary(ILog log, Platform.Storage.ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
        {
        }
    }
}
