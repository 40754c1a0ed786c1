/*
 * Dialog listing the donators of a hero request. The caller's donator list is passed unchanged to
 * the serialized DonatorView, which displays it.
 */
using System.Collections.Generic;
using Controls;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Windows.Clan;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;

namespace GameGUI.Windows.Chat
{
    public class DonatorsWindow : GUIDialog
    {
        [SerializeField] DonatorView _donatorView;
        
        public DonatorsWindow()
        {
        }

        public void setDonatorsDataSource(List<GODonatorsInfo> requestDataSource)
        {
            _donatorView.setDataSource(requestDataSource);
        }
    }
}
