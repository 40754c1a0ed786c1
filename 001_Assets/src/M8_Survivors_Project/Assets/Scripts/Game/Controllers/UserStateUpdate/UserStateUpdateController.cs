/*
 * A ServerMessageHandler subclass that only forwards its path argument to the base constructor.
 */
namespace Game
{
    using Core;
    using Data;
    using Server;

    internal class UserStateHandlerAttribute : ServerMessageHandler
    {
        public UserStateHandlerAttribute(string path)
            : base(path)
        { }
    }
}
