namespace Data.GameObjects
{
    #region Quests

    /// <summary>
    /// handlers
    /// </summary>
    public enum QuestNodeAction
    {
        /// <summary>
        /// Values are implicit: init is 0, exit is 1.
        /// </summary>
        init,
        exit
    }

    /// <summary>
    /// Часть кода квестов, позволяющая серверу модифицировать состояние и действия относительно клиента.
    /// </summary>
    public enum QuestsModifiers
    {
        daily_quest_reset
    }

    /// <summary>
    /// Состояние айтема квеста
    /// </summary>
    public enum QuestNodeStatus
    {
        /// <summary>
        /// inactive is 0, so a default QuestNodeStatus reads as inactive.
        /// </summary>
        inactive,

        active,
        finished,
        completed
    }

    /// <summary>
    /// Состояние квеста
    /// </summary>
    public enum QuestStatus
    {
        /// <summary>
        /// Starts at 1, so default(QuestStatus) is 0, which names no member; check for it when
        /// reading unset data.
        /// </summary>
        available = 1,
        active,
        finished,
        completed
    }
    #endregion
}
