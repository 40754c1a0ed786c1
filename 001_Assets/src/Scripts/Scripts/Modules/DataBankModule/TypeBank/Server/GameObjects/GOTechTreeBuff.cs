using Data.GameObjects;


namespace Data.GameObjects
{
    /// <summary>
    /// статусы доков технологий.
    /// </summary>
    public enum TechTreeBuffStatus
    {
        /// <summary>
        /// locked is 0, so a default status reads as locked.
        /// </summary>
        locked,
        unlocked
    }
}
