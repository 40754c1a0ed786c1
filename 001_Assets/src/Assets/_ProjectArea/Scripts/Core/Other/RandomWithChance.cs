using System;

/// <summary>
/// Adds percentage chance rolls to System.Random, drawing a roll from 1 to 100.
/// </summary>
public class RandomWithChance : Random
{
	public RandomWithChance () : base ()
	{
	}

	public RandomWithChance (int seed) : base (seed)
	{
	}

	private int getRandom()
	{
		return this.Next (100) + 1;
	}

	public virtual bool isChanceSuccess(int chance)
	{
		// A chance of 0 always fails, and 100 or more always succeeds. For example, chance 30
		// succeeds on rolls 1–30.
		return chance == 0 ? false : this.getRandom() <= chance;
	}

    public virtual bool isChanceSuccess(float chance)
    {
        // The float form takes a fraction, so 0.3 succeeds on rolls up to 30.
        return chance == 0 ? false : this.getRandom() <= chance * 100;
    }
}
