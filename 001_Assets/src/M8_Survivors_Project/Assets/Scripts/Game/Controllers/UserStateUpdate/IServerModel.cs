namespace Game
{
    /// <summary>
    /// Модель, которая получает данные от сервера (см. ServerModel).
    /// </summary>
    public interface IServerModel
    {
    }
}
