using Data.GameObjects;

namespace Data.Server.Game
{
    /// <summary>
    /// Типы уничтожения и преобразования предметов
    /// </summary>
    public enum destoryGearType
    {
        /// <summary>
        /// The type name is spelled as it stands; gear_destroy is 0, the default.
        /// </summary>
        gear_destroy,
        gear_extract
    }
}
