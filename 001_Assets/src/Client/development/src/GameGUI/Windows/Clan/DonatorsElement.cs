/*
 * Fills one row of the donators list from a GODonatorsInfo. The base class applies the shared
 * person data first. Then the user info, the custom background, the formatted hero count and the
 * hero portrait are set.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Controls;

namespace GameGUI.Windows.Clan
{
    public class DonatorsElement : ClanPersonElement<GODonatorsInfo>
    {
        [SerializeField] private Text count;
        [SerializeField] private Image heroPortrait;
        
        public DonatorsElement(){}
        
        public override void SetData(GODonatorsInfo data)
        {
            base.SetData(data);
            setUserInfo(data.user);
            setCustomback();
            count.text = GUIUtils.formatNumber(data.heroCount, false);
            heroPortrait.sprite = data.heroAvatar;
        }
    } // class DonatorsElement
} // namespace GameGUI.Windows.Clan
