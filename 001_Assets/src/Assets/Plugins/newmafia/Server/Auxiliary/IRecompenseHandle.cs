using System;
using Game.Auxiliary;

namespace Server.Auxiliary
{
    /// <summary>
    /// Награда с сервера, которая ещё не показана игроку. Dispose - награда зачислена.
    /// </summary>
    public interface IRecompenseHandle : IDisposable
    {
        RecompenseHelper recompense { get; }
    }
}
