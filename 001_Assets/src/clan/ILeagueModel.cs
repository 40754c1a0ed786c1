/*
 * Declares the league model. It requests division info, starts a clan war and computes the order
 * exposed as leagueOrder. It reports the last league stash as an int pair alongside
 * seenLastLeagueStash, and read-only properties give season end, league names and counters.
 */
using System;
using System.Collections.Generic;
using Data.Server.Clan;
using Data.GameObjects.Clan;
using Data.GameObjects.League;
using Data.GameObjects;
using Game;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
    public interface ILeagueModel : IServerModel
    {
        void getDivisionInfo();
        void clanWarInit(string clanId, int time);
        /// <summary>
        /// strongUpdateLeague defaults to false, so callers may omit it.
        /// </summary>
        void calculateLeagueOrder(bool strongUpdateLeague = false);
        KeyValuePair<int, int> getLastLeagueStash();
        void seenLastLeagueStash();

        /// <summary>
        /// A long, unlike the int counters below.
        /// </summary>
        long seasonEnd { get; }
        string myLeague { get; }
        string lastLeague { get; }
        int demotion { get; }
        int promotion { get; }
        int clanCount { get; }
        int changeLeague { get; }
        List<LeagueRibbonInfo> leagueOrder { get; }
        string myDivisionId { get; }

        event Action onWarInitError;
        event Action onDivisionUpdate;
        event Action<List<GOClanMeta>> onClanInfoLeagueReceived;
    }
}
