/*
 * Lists six damage categories, valued 0 to 5 in declaration order.
 */
namespace Data.Battle
{
    public enum DamageType
    {
        Base,
        Mod,
        Hate,
        Crit,
        QTE,
        Modification
    }
}
