/*
 * Registers LevelUpModel as what the ILevelUpModel smart factory creates.
 */
using Core;
using Game.Quest;

namespace GameGUI.Windows.LevelUp {
  public class LevelUpModelServiceInitializer : IServiceInitializer {
    public void registerServices(IIoC ioc) {
      ioc.register<ISmartFactory<ILevelUpModel>, SmartFactory<ILevelUpModel, LevelUpModel>>();
    }
  }
}
