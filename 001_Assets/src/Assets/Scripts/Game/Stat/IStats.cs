namespace Game.Stat
{
    /// <summary>
    /// Интерфейс для сбора статистики
    /// </summary>
    public interface IStat
    {
        /// <summary>
        /// With no groups passed, params supplies an empty array, not null.
        /// </summary>
        void sendEvent(StatEvent statEvent, params StatFieldsName.FieldGroups[] statGroups);
        void setProject(string projectName);
    }
}
