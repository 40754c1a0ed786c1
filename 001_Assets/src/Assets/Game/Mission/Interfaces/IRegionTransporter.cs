/*
 * Moves the player to a boss, PvP building, encounter, PvP ship or the weekly target; every move
 * except the weekly one returns a bool.
 */
namespace Game.Mission {
    using Data;



    public interface IRegionTransporter {
        bool transportToBoss(string bossId, string region);
        bool transportToPvpBuilding(string buildingType);
        bool transportToMainEncounter();
        bool transportToExtraEncounter();
        bool transportToPvpShip();
        void transportToWeekly();
    }
}
