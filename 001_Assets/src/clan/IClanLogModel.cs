/*
 * Declares the clan log model. It loads the log and user info for a list of strings and takes raw
 * server events as a string-to-object map through clanLogUpdate. It returns the GOClanLog list and
 * raises log, user info and clan info events.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Game;

namespace GameGUI.Windows.Clan
{
    public interface IClanLogModel : IServerModel
    {
        event Action onClanLogUpdate;
        event Action onUsersInfoLoad;
        event Action onClansInfoLoad;

        void loadClanLog();
        void loadUserInfo(List<string> user_id);
        void clanLogUpdate(Dictionary<string, object> serverEvent);
        List<GOClanLog> getMyClanLog();
    }
}
