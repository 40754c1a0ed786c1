/// <summary>
/// Role of a hero in one battle step; turnSide looks for Attacker.
/// </summary>
public enum HeroRole
{
	Neutral,
	Attacker,
	Defender,
	Dead
}
