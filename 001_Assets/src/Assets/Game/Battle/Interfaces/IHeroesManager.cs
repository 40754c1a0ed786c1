namespace Game.Battle {
    using Data.GameObjects;

    /// <summary>
    /// Manages hero controllers in the scene. It creates them from hero data or adds one by name
    /// and enhance level, sets or toggles weapons, hides or deletes them, and looks them up by id
    /// or name.
    /// </summary>
    public interface IHeroesManager {
        int heroesCount { get; }
        void createHeroes(GOHero[] heroes);
        HeroController addHero(string heroName, int enhanceLevel);
        void setWeapons(HeroController hero, string weapons);
        void changeWeaponsVisible(HeroController hero, bool visibleRight, bool visibleLeft);
        void deleteHeroesWithGameObjects();
        void deleteHeroes();
        void hideHero(int id);
        void hideAllHeroes();
        HeroController getHero(int id);
        HeroController getHero(string heroName);
        int getHeroId(HeroController hero);
    }
}
