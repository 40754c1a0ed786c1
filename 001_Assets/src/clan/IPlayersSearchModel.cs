/*
 * Declares a player search that takes rating, power, page, a name and an int notMember.
 * onSearchComplete carries a GOUserInfoWrapper list.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;

namespace GameGUI.Windows.Clan
{
    public interface IPlayersSearchModel : IServerModel
    {
        event Action<List<GOUserInfoWrapper>> onSearchComplete;

        void search(int rating, int power, int page, string name, int notMember);
    }
}
