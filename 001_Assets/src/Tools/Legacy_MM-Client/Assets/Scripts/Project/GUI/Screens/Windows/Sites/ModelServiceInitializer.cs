/*
 * Registers a SmartFactory that builds SitesModel as the IoC binding for
 * ISmartFactory<ISitesModel>.
 */
using Core;

namespace GameGUI.Windows.Sites
{
    public class ModelServiceInitializer : IServiceInitializer
    {
        #region IServiceInitializer implementation

        public void registerServices(IIoC ioc)
        {
            ioc.register<ISmartFactory<ISitesModel>, SmartFactory<ISitesModel, SitesModel>>();
        }

        #endregion
    }
}
