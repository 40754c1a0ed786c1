/*
 * Declares the ladder dialog. LadderType holds clan or player mode, and the two init methods load
 * the matching list. myProfile and clanProfile set a single entry, changeLoading toggles a loading
 * state, and onTabChangedEvent reports a LadderTabs value.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;

namespace GameGUI.Windows.Ladder
{
    public interface ILadderWindow : IGUIDialog, IGUIView
    {
        LadderType LadderType { get; set; }

        void initClanLadder(List<GOClanMeta> data);
        /// <summary>
        /// Takes the same list type that ILadderModel's user ladder events deliver as their first
        /// argument.
        /// </summary>
        void initPlayerLadder(List<GOUserInfoWrapper> data);
        GOUserInfoWrapper myProfile { set; }
        GOClanMeta clanProfile { set; }
        void changeLoading(bool value);
        event Action<LadderTabs> onTabChangedEvent;
    }
}
