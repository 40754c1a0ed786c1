/*
 * Shows a fixed set of "+N" card bonus badges. Each slot in _cardBonuses takes the value at the
 * same index of the bonus list and is hidden when that value is zero or missing. When the bonuses
 * sum to zero, the optional _showEmpty mode forces the first slot to show "+0". The title is shown
 * only when the sum is positive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class CardBonuses : GUIView
    {
        [SerializeField] private GameObject _title;
        [SerializeField] private List<GameObject> _cardBonuses;
        [SerializeField] private bool _showEmpty;
        
        public void updateBonuses(List<int> bonuses)
        {
            for (var i = 0; i < _cardBonuses.Count; i++)
            {
                // Slots beyond the list length, or every slot when the list is null, get 0 and are
                // hidden; e.g. three slots with [2, 0] show "+2" and hide the other two.
                var bonus = bonuses != null && bonuses.Count > i ? bonuses[i] : 0;
                updateCardBonus(_cardBonuses[i], bonus);
            }

            if (bonuses == null || bonuses.Sum() == 0)
            {
                if (_showEmpty)
                {
                    // Needs at least one slot; this re-enables slot 0, which the loop above has
                    // just hidden.
                    updateCardBonus(_cardBonuses[0], 0, true);
                }
            }
            
            if (_title != null)
            {
                _title.gameObject.SetActive(bonuses != null && bonuses.Sum() > 0);
            }
        }

        public void updateBonuses(Game.BonusesHelper.CardBonuses cardBonuses)
        {
            updateBonuses(cardBonuses.getValuesList());
        }

        private void updateCardBonus(GameObject go, int bonus, bool force = false)
        {
            // force lets a zero bonus be displayed; zero and negative values are hidden unless
            // forced.
            if (bonus > 0 || force)
            {
                go.SetActive(true);
                go.GetComponentInChildren<Text>().text = string.Format("+{0}", bonus);
            }
            else
            {
                go.SetActive(false);
            }
        }
    }
}
