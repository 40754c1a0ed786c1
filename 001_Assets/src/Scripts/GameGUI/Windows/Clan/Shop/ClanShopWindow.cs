/*
 * Clan shop dialog that marks clan shop notifications as seen as soon as it awakes.
 */
using UnityEngine;
using GameGUI.Notification;

namespace GameGUI.Windows.Clan.Shop
{
    public class ClanShopWindow : GUIDialog
    {
        protected override void Awake()
        {
            base.Awake();
            TheGame.ioc.getClass<IGUINotificationAggregator>(false).seenNotifications(NotificationType.ClanShop);
        }
    }
}
