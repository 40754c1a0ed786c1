using UnityEngine;

namespace GameGUI.Windows
{
    // Окно боссов клана: строка-образец BossViewItem, копии которой заполняют список
    public class BossListWindow : GameplayWindow
    {
        [SerializeField] private BossViewItem _bossItem;

        public BossViewItem dupeBossItem()
        {
            return GUIUtils.dupe(_bossItem);
        }
    }
}
