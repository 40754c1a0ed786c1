/*
 * Contract for the clan log: update and load notifications, user info requests, and building
 * display log entries from player state.
 */
using System;
using Data.GameObjects.Clan;
using System.Collections.Generic;

namespace GameGUI.Windows.Clan
{
    public interface IClanLogModel : Game.IServerModel
    {
        event Action onClanLogUpdate;
        event Action onUsersInfoLoad;
        event Action onClansInfoLoad;

        void loadUserInfo(List<string> user_id);

        List<GOClanLog> getMyClanLog();
        void loadClanLog();
    }
}
