namespace Server
{
    /// <summary>
    /// Серверы, к которым подключается клиент. Имя типа уходит в лобби (idents) и ищется в его ответе.
    /// </summary>
    public enum ServerType
    {
        Game,
        Chat,
        UserInfo
    }
}
