/*
 * Screen name constants, plus a check that treats any name beginning with "sc_region" as a mission
 * screen.
 */
namespace GameGUI
{
    public static class ScreenNames
    {
        public const string GlobalMapScreen = "GlobalMapScreen";
        public const string ShipScreen = "ShipScreen";
        public const string SquadScreen = "SquadScreen";
        public const string BoosterScreen = "BoosterScreen";
        public const string BattleScreen = "BattleScreen";

        public static bool isMission(this string currentScreenName)
        {
            // A null name throws NullReferenceException here.
            return currentScreenName.StartsWith("sc_region");
        }
    }
}
