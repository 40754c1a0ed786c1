using System;

/// <summary>
/// Type extention that simplify enum description 
/// </summary>
public static class SequenceTypeExtention
{
    /// <summary>
    /// True for the four poison sequence types, including the death and defend variants.
    /// </summary>
    public static bool isPoison(this SequenceType type)
    {
        return type == SequenceType.Poison 
            || type == SequenceType.PoisonDeath
            || type == SequenceType.PoisonDefend
            || type == SequenceType.PoisonDefendDeath;
    }
}
