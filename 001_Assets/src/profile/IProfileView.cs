/*
 * Declares the profile dialog. Set-only properties carry loading, level, name, avatar, score,
 * input block and button flags. Methods fill tabs, charts, progress, clan data, stats and button
 * states, and seven events report user actions. Tab here resolves to GameGUI.Windows.Profile.Tab.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using UnityEngine;
using UnityEngine.Events;

namespace GameGUI.Windows.Profile
{
    public interface IProfileView : IGUIDialog, IGUIView
    {
        event Action<Tab> onTabChanged;
        event Action onOpenPortraits;
        event Action onClanLeave;
        event Action onInviteToClan;
        event Action onLookAtShip;
        event Action onOpenPrivateChat;
        event Action onUnblockPrivateChat;

        bool loadingActive { set; }
        int level { set; }
        string profileName { set; }
        string profileAvatarImage { set; }
        bool editButton { set; }
        bool leaveButton { set; }
        bool lookAtShipButton { set; }
        bool privateChatButton { set; }
        bool chartActive { set; }
        bool blockInput { set; }
        int playerScore { set; }
        void dataReceived();
        void showTab(Tab tab);
        void showChart(List<Chart> parts);
        /// <summary>
        /// Takes one normalized main value and a list of float region values.
        /// </summary>
        void setMainProgress(float mainProgressNormalized, List<float> regions);
        /// <summary>
        /// Takes clan fields as strings, with a bool for war.
        /// </summary>
        void setClanData(string clanId, string clanName, string clanAvatar, string clanCountry, bool clanInWar, string league);
        void setInviteClan(InviteReason inivteReason);
        void revisibleClanItems(bool isMe, bool personInClan);
        void disableTabButton(Tab tab);
        void refreshLeaveBtn(bool inWar);
        /// <summary>
        /// Returns a Transform that addStat accepts as its parent.
        /// </summary>
        Transform createStatsPanel(Tab tab);
        Stat addStat(Transform parent, string stat);
        /// <summary>
        /// This overload adds a template name string.
        /// </summary>
        Stat addStat(Transform parent, string stat, string statTemplateName);
        /// <summary>
        /// timerInjection is a nullable long, so callers may pass null.
        /// </summary>
        void setPrivateChatButtonState(ButtonState state, string unavalibleReason, long? timerInjection);
        void setOpenShipButtonState(ButtonState state);
        /// <summary>
        /// Takes a ban flag and a BanProfileInfo together.
        /// </summary>
        void setBunStatus(bool bunned, BanProfileInfo banInfo);
    }
}
