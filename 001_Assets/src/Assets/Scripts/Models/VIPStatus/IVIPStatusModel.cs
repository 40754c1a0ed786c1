/*
 * Registers VIPStatusModel in the IoC container as the implementation resolved for
 * IVIPStatusModel.
 */
#region Using Directives


using Core;

using Data;
using Data.GameObjects;
using Data.Server;

using Server;

#endregion

namespace GameGUI.Windows.VIPStatus {
    #region Registration
    /// <summary>
    /// класс регистрации VIPStatusModel.
    /// </summary>
    /// <created>7/11/2017</created>
    /// <changed>7/11/2017</changed>
    public class VIPStatusModelModelReg : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            ioc.register<IVIPStatusModel, VIPStatusModel>();
        }
    }
    #endregion
}
