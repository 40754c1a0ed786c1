/*
 * Declares the clan war model. It fetches clan data and updates battles, and it exposes the
 * attacking and defending clans, both sides' player counts and info, time left, settable extra
 * time and whether the clan is at war. Events report data arrival, matches, battle ends and
 * cancels, count changes, preparation and war end.
 */
namespace Game.Clan.ClanWar {
    using Data.GameObjects.Clan;
    using System;
    using System.Collections.Generic;

    public interface IClanWarModel {
        event Action onClanDataReceived;
        event Action<string, string, string, bool> onPlayersMatches;
        event Action<string, string, bool> onBattleEnd;
        event Action<string, string, bool> onBattleCancel;
        event Action onPlayerInBattle;
        event Action<int, int> onPlayersChange;
        event Action onClanWarPrepare;
        event Action<string> onClanWarEnd;
        int additionalTime { get; set; }
        int timeLeft { get; }
        string attackerClan { get; }
        string defenderClan { get; }
        int friendPlayersCount { get; }
        int foePlayersCount { get; }
        GOClanInfo friendClanInfo { get; }
        GOClanInfo foeClanInfo { get; }
        bool isClanInWar { get; }

        Dictionary<string, bool> getPlayers(string clanId);
        Dictionary<string, GOClanWarUser> getPlayersData();
        void getClanData();
        void updateBattles();
    }
}
