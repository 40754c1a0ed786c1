/*
 * Declares the clan stash model. It claims and edits the stash, returns per-rank settings, the
 * player's reward and the stash value, and takes raw server events through clanStashUpdate.
 * onClanStashUpdate reports changes.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Data.Server.Clan;
using Game;
using Game.Auxiliary;

namespace GameGUI.Windows.Clan
{
    public interface IClanStashModel : IServerModel
    {
        /// <summary>
        /// onDone defaults to null, so the callback can be omitted.
        /// </summary>
        void claimStash(Action onDone = null);
        void editStash(float leader, float first_assistant, float officier, float member);
        Dictionary<ClanMemberRank, float> getClanStashSettings();
        int getMyStashReward();
        int getClanStashValue();
        /// <summary>
        /// Takes the same four rank shares, in the same order, as editStash.
        /// </summary>
        int getMyStashReward(float leader, float first_assistant, float officier, float member);
        /// <summary>
        /// Returns a RecompenseHelper rather than a bool.
        /// </summary>
        RecompenseHelper isRewardAvalible();
        void clanStashUpdate(Dictionary<string, object> serverEvent);

        event Action onClanStashUpdate;
    }
}
