/*
 * Registers PlayerState as the IPlayerState implementation in the IoC container during service
 * setup.
 */
namespace Game
{
    using Core;

    public class PlayerStateInitializer : IServiceInitializer
    {
        public PlayerStateInitializer() { }

        public void registerServices(IIoC ioc)
        {
            ioc.register<IPlayerState, PlayerState>();
        }
    }
}
