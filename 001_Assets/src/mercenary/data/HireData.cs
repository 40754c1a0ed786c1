/*
 * Holds hire details passed by IMarketView.OnHire. As a struct with public fields it is copied on
 * assignment, and default(HireData) has zero numbers and null strings.
 */
namespace GameGUI.Windows.Mercenary
{
    public struct HireData
    {
        public int battle_count;
        public string heroName;
        public float price;
        public string holderName;
        public string market;
    }
}
