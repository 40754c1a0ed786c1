/// <summary>
/// Герой, нужный последовательности: роль, имя и типы героя (маска HeroType), которые ей подходят
/// </summary>
public class CutsceneSequenceHero : SequenceShotHero
{
    public HeroType heroType;

    public CutsceneSequenceHero() { }

    public CutsceneSequenceHero(CutsceneSequenceHero hero) : base(hero)
    {
        heroType = hero.heroType;
    }
}
