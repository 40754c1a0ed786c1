namespace Platform.DebugStuff
{
    /// <summary>
    /// Кондиционер, который позволяет добавлять задержки в получении и отправлении пакетов
    /// чтобы проверять как ведёт себя сервер при частичных потерях пакетов, сильных задержках и т.п.
    /// </summary>
    public static class NetworkConditioner
    {
        /// <summary>
        /// Values are in milliseconds. They are static, so they are shared across the process, and
        /// they default to zero.
        /// </summary>
        public static int receiveDelayMs { get; set; }

        public static int sendDelayMs { get; set; }
    }
}
