namespace Server
{
    /// <summary>
    /// Соединение с сервером удалённой отладки.
    /// </summary>
    public interface IRemoteState
    {
        void connect(string hostWithPort);
        void shutdown();
    }
}
