/*
 * Declares the ladder model. It has four request methods, one for each pairing of user or clan
 * with global or daily, and four events named in the same pattern.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;

namespace GameGUI.Windows.Clan
{
    public interface ILadderModel : IServerModel
    {
        void userGlobalLadder();
        void clanGlobalLadder();
        void userDailyLadder();
        void clanDailyLadder();
        
        /// <summary>
        /// Each event carries a list, one entry of the same type and an int. For users, the first
        /// two arguments fit ILadderWindow.initPlayerLadder and myProfile; for clans, they fit
        /// initClanLadder and clanProfile.
        /// </summary>
        event Action<List<GOUserInfoWrapper>, GOUserInfoWrapper, int> updateGlobalUsersLadder;
        event Action<List<GOClanMeta>, GOClanMeta, int> updateGlobalClansLadder;
        event Action<List<GOUserInfoWrapper>, GOUserInfoWrapper, int> updateDailyUsersLadder;
        event Action<List<GOClanMeta>, GOClanMeta, int> updateDailyClansLadder;
    }
}
