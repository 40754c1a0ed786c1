/*
 * Holds plain values for one ribbon entry: its id, index, image name, color, active flag, and
 * division and clan counts.
 */
namespace Data.GameObjects.League {
    /// <summary>
    /// Данные отрисовки ленты лиг
    /// </summary>
    public class LeagueRibbonInfo {
        public string id;
        public int ind;
        public string imgName;
        public bool isActive;
        public int divisionCount;
        public int clansInDivision;
        public int clansInMaxLeague;
        public string color;
    }
}
