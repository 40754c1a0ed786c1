using TMPro;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
    /// <summary>
    /// Казна чужого клана в его лобби: сколько в казне и сколько из неё можно захватить войной.
    /// </summary>
    public class EnemyStashView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _stashValue;
        [SerializeField] private TextMeshProUGUI _captureValue;

        public void setStashData(int stash, int captureValue)
        {
            gameObject.SetActive(true);
            _stashValue.text = GUIUtils.formatNumber(stash, false);
            _captureValue.text = GUIUtils.formatNumber(captureValue, false);
        }
    }
}
