/// <summary>
/// Creates HeroController objects from GOHero data, or from a hero name and enhance level.
/// </summary>
public interface IHeroesFactory
{
    HeroController[] createHeroes(Data.GameObjects.GOHero[] heroes);
    HeroController createHero(Data.GameObjects.GOHero hero);
    HeroController createHero(string heroName, int enhanceLevel);
}
