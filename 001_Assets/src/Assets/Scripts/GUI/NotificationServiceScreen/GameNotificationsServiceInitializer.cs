/*
 * Registers GameNotifications as the container's implementation of IGameNotifications.
 */
using Core;

namespace Game.Notifications {

    // IoC
    public class GameNotificationsServiceInitializer : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            ioc.register<IGameNotifications, GameNotifications> ();
        }
    }
}
