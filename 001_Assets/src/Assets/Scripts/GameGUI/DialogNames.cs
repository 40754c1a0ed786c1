/*
 * Holds string constants naming four dialog windows, each constant's value matching its own name.
 */
namespace GameGUI
{
    public static class DialogNames
    {
        public const string BattlePrepareWindow = "BattlePrepareWindow";
        public const string HeroInfoWindow = "HeroInfoWindow";
        public const string HeroCollectionWindow = "HeroCollectionWindow";
        public const string GearWindow = "GearWindow";
    }
}
