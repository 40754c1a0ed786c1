/*
 * Declares the clan server model. Its methods create, edit, join, search, destroy and leave clans,
 * and manage members, ranks, requests, candidates and invites. Events report results back, and the
 * list properties supply country, color, emblem and background choices.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Game;
using Data.Server.Clan;


namespace GameGUI.Windows.Clan
{
    public interface IClanModel : IServerModel
    {
        bool isDataReceived { get; }
        List<string> clanCountries { get; }
        List<ClanImages.ColourTemplate> clanImgColours { get; }
        List<ClanImages.ImageTemplate> clanEmblems { get; }
        List<ClanImages.ImageTemplate> clanBackgrounds { get; }

        event Action<Game.Auxiliary.RecompenseHelper> onReceivedClanPrice;
        /// <summary>
        /// Delivers a List&lt;GOClanMeta&gt;, the type ILadderWindow.initClanLadder takes.
        /// </summary>
        event Action<List<GOClanMeta>> onClanLadderReceived;
        event Action onClansInfoLoad;
        event Action<GOClan> onPlayerClanUpdate;
        event Action<string> onClanChangeFailed;
        event Action onUsersInfoLoad;
        event Action<string> onClanRequestLogUpdate;
        event Action onClanMemebersUpdate;
        event Action onClanRequestUpdate;
        event Action onClanCandidatesUpdate;
        event Action onClanInvitesUpdate;
        event Action onInviteUpdate;
        event Action<string> onInviteCandidate;
        event Action onClanGetDataComplete;
        event Action onClanDestroed;

        /// <summary>
        /// clanCreate and clanEdit take the same ClanCreateParams type.
        /// </summary>
        void clanCreate(ClanCreateParams parameters);
        void clanCreatePrepare();
        void changeName(string name);
        void clanEdit(ClanCreateParams parameters);
        void clanJoin(string clan_id);
        void clanDestroy();
        /// <summary>
        /// rating, size, page and available are ints, while region and name are strings.
        /// </summary>
        void clansSearch(int rating, int size, string region, int page, string name, int available);
        
        void getMyInvites();
        void getClanProfile(string clan_id);
        void loadClanCandidates();

        void leaveClan(string user_id);
        void changeClanLead(string user_id);
        void changeRank(string user_id, bool isUp);
        void inviteUser(string user_id);
        
        void loadRequestsInfo();
        void loadCandidatesInfo();
        void applyRequest(string request_id);
        void rejectRequest(string request_id);
        void applyInvite(string clan_id);
        void rejectInvite(string clan_id);
        /// <summary>
        /// Returns an InviteReason, the type IProfileView.setInviteClan takes.
        /// </summary>
        InviteReason getInviteReason(string userId);
        string getUserCountry();

        /// <summary>
        /// loadClanMembers and getLoadClanMembers take the same string-keyed GOClanMemberInfo map;
        /// only the second returns a List&lt;GOClanMember&gt;.
        /// </summary>
        void loadClanMembers(Dictionary<string, GOClanMemberInfo> clanMembers);
        List<GOClanRequest> getMyClanRequests();
        List<GOClanCandidates> getMyClanCandidates();
        List<GOClanMember> getLoadClanMembers(Dictionary<string, GOClanMemberInfo> clanMembers);
    }
}
