namespace Game
{
    /// <summary>
    /// Модель, которая получает данные от сервера (см. ServerModel); Dispose отписывает её от сервера.
    /// </summary>
    public interface IServerModel : System.IDisposable
    {
    }
}
