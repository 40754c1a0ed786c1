/// <summary>
/// Тип героя по оружию (флаги: в запросах сцен можно указать несколько типов)
/// </summary>
[System.Flags]
public enum HeroType
{
	Swordsman = 1,
	Bowman = 2,
	Dartman = 4,
	Pistolero = 8,
	Rifleman = 16,
	TwoPistolMan = 32
}
