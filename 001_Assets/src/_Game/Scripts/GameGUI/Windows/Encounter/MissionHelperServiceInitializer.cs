/*
 * Registers EncounterModel as the implementation behind the IEncounterModel smart factory in the
 * IoC container.
 */
using Core;

namespace GameGUI.Windows.Encounter {
    public class MissionHelperServiceInitializer : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            ioc.register<ISmartFactory<IEncounterModel>, SmartFactory<IEncounterModel, EncounterModel>>();
        }
    }
}
