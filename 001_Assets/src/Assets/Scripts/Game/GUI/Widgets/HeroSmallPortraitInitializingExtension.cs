/*
 * Fills a HeroSmallPortrait from a GOHero: the avatar comes from the template found by HeroName in
 * the heroes library, and level, enhancement and rarity come from the hero itself.
 */
using Data.GameObjects;
using Game;

namespace GameGUI
{
    public static class HeroSmallPortraitInitializingExtension
    {
        public static void initFrom(this HeroSmallPortrait portrait, GOHero hero)
        {
            IHeroesLibrary library = TheGame.ioc.getClass<IHeroesLibrary>();
            GOHeroTemplate template = library.heroById(hero.HeroName);
            portrait.imageName = template.small_portrait;
            portrait.setLevel(hero.Level);
            portrait.setEnhancement(hero.EnhanceLevel, hero.Rarity);
            portrait.setRarity(hero.Rarity);
        }
    }
}
