/*
 * Placeholder GOHero types for portraits whose hero is not known: a plain unknown named "Unknown",
 * and a pack named "UnknownPack" that carries a pack number. Static helpers build arrays of one or
 * three unknowns, or two or three packs numbered from 1. initFrom(GOHero) treats both types as
 * non-interactive and shows a pack's number as its squad.
 */
using Data.GameObjects;
using GameGUI.Windows.Gear;

namespace GameGUI
{
    public class GOHeroUnknown : GOHero
    {
        public GOHeroUnknown()
        {
            HeroName = "Unknown";
        }

        public static GOHeroUnknown[] getOne()
        {
            return new[] { new GOHeroUnknown() };
        }
        public static GOHeroUnknown[] getThree()
        {
            return new[] { new GOHeroUnknown(), new GOHeroUnknown(), new GOHeroUnknown() };
        }
    }

    public class GOHeroUnknownPack : GOHero
    {
        /// <summary>
        /// Passed to showSquad when a portrait is filled from this pack.
        /// </summary>
        public int packNum;

        public GOHeroUnknownPack(int packNum)
        {
            HeroName = "UnknownPack";
            this.packNum = packNum;
        }

        public static GOHeroUnknownPack[] getTwo()
        {
            return new[] { new GOHeroUnknownPack(1), new GOHeroUnknownPack(2) };
        }
        public static GOHeroUnknownPack[] getThree()
        {
            return new[] { new GOHeroUnknownPack(1), new GOHeroUnknownPack(2), new GOHeroUnknownPack(3) };
        }
    }
}
