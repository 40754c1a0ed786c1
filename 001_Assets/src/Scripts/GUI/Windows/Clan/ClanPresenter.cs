/*
 * Drives the clan window. showClanLobby opens the window for a clan id and asks the clans library
 * for that clan. When the reply arrives, clanDataLobbyReceived fills the header, subscribes to
 * model, window and dispatcher events, and loads the members tab. Every tab load follows one
 * pattern: subscribe a handler to a model event, start a model call, and let the handler
 * unsubscribe itself and push the result into the window. _lobbyInfo, _selectedTab, isMyClan and
 * _currentCandidates are the state these handlers share. Closing the window runs
 * clanInfoUnsubscribe and shutdown.
 */
using Data.GameObjects.Clan;
using Game.Clan.ClanWar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameGUI.Windows.Clan
{
    public class ClanPresenter
    {
        /// <summary>
        /// The values follow the tab panel indices 0 to 3 that the window sets up. The stash tab,
        /// at index 4, has no member here.
        /// </summary>
        private enum Tab { Members, Request, Candidates, Activity}

        private readonly IClanModel _clanModel;
        private readonly IClanWarModel _clanWarModel;
        private readonly ILeagueModel _leagueModel;
        private readonly IGUIManager _guiManager;

        private LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();
        private LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();

        private ClanWindow _clanWindow;
        private Tab _selectedTab;
        /// <summary>
        /// Holds the member being promoted between showing the leader-change warning and its
        /// confirmation in changeLeaderConfim.
        /// </summary>
        private string _newLeadUserId;
        private MessageBoxWindow _deleteWarning;
        private MessageBoxWindow _changeLeadWarning;
        /// <summary>
        /// A private copy of the candidate list. inInviteSuccess trims it, so an invited user
        /// disappears without a new request.
        /// </summary>
        private List<GOClanCandidates> _currentCandidates = new List<GOClanCandidates>();
        /// <summary>
        /// The latest clan info from the clans library. Its members dictionary is what the members
        /// tab loads.
        /// </summary>
        private GOClanInfo _lobbyInfo;
        private string _clanId;
        private bool isMyClan;

        public ClanPresenter(IClanModel _clanModel, IClanWarModel clanWarModel, ILeagueModel leagueModel, IGUIManager _guiManager)
        {
            this._clanModel = _clanModel;
            this._guiManager = _guiManager;
            _leagueModel = leagueModel;
            _clanWarModel = clanWarModel;
        }

        /// <summary>
        /// Runs when the window closes. It removes the model and dispatcher handlers and nulls
        /// _clanWindow, so clanDataLobbyReceived ignores replies that arrive after the close.
        /// </summary>
        private void shutdown(IGUIView a)
        {
            _clanModel.onPlayerClanUpdate -= refreshData;
            _clanModel.onUsersInfoLoad -= loadRequests;
            _clanModel.onUsersInfoLoad -= loadClanMember;
            _clanModel.onUsersInfoLoad -= loadCandidatesFromModel;
            _clanModel.onInviteCandidate -= inInviteSuccess;
            _clanModel.onClanCandidatesUpdate -= loadCandidatesInfo;
            _clanModel.onClanMemebersUpdate -= refresMembers;
            _clanModel.onClanRequestUpdate -= activateRequestView;
            _clanModel.onClanInvitesUpdate -= activateRequestView;
            _eventDispatcher.instance.removeEventListener("clan_war_prepare", reloadTabOnChangeWar);
            _eventDispatcher.instance.removeEventListener("clan_war_end", reloadTabOnChangeWar);
            _eventDispatcher.instance.removeEventListener("clans_update", clanProfileUpd);
            _clanWindow = null;
        }

        /// <summary>
        /// Cancels the pending clans library request for _clanId, which showClanLobby set before
        /// making that request.
        /// </summary>
        private void clanInfoUnsubscribe(IGUIView a)
        {
            var clansLibrary = TheGame.ioc.getClass<IClansLibrary>();
            clansLibrary.removeRequest(clanDataLobbyReceived, _clanId);
        }

        public void showClan()
        {
            showClanLobby(_playerState.instance.state.clan.id);
        }

        public void showClanLobby(string clanId)
        {
            // Stored first because clanInfoUnsubscribe, attached in showWindow, uses it to cancel
            // this request.
            _clanId = clanId;
            showWindow();
            var clansLibrary = TheGame.ioc.getClass<IClansLibrary>();
            clansLibrary.getClans(clanDataLobbyReceived, clanId);
        }

        private void showWindow()
        {
            // When a clan window is already the current window, nothing new is loaded and
            // _clanWindow keeps its earlier reference.
            if (_guiManager.currentWindow != null && _guiManager.currentWindow is ClanWindow)
                return;

            _clanWindow = _guiManager.loadWindow<ClanWindow>();
            _clanWindow.onClosing += clanInfoUnsubscribe;
            _clanWindow.show();
            // Loading stays active until a tab handler clears it.
            _clanWindow.loadingActive = true;
        }

        private void clanDataLobbyReceived(Data.GameObjects.Clan.GOClanInfo clan)
        {
            // Drops replies that arrive after shutdown has cleared the window, and replies that
            // have no members dictionary.
            if (_clanWindow != null && clan != null && clan.members != null)
            {
                subscribeClanData();
                _lobbyInfo = clan;
                isMyClan = ClanGOHelper.isPlayerInClanById(_clanId);
                if (isMyClan)
                    _clanWindow.isClanInWar = _clanWarModel.isClanInWar;
                _clanWindow.setClanData(_clanId, clan, clan.members.Count, ClanGOHelper.getOnlineUsersCountByMembers(new List<string>(clan.members.Keys)), isMyClan);
                if (!isMyClan)
                {
                    // For another clan, the stash view shows that clan's stash together with a
                    // capture value computed from the player's own clan war coefficients.
                    var stashData = ClanGOHelper.playerClanData.war;
                    var captureValue = Helpers.MathHelper.captureStashValue(clan.stash, stashData.stash_steal_coef_1, stashData.stash_steal_coef_2, stashData.stash_steal_coef_3);
                    _clanWindow.stashView.setStashData(clan.stash, captureValue);
                }

                // Index 0 is the members tab, so every lobby reply reloads the members.
                reloadDataTab(0);
            }
        }

        private void subscribeClanData()
        {
            _clanModel.onPlayerClanUpdate += refreshData;
            _clanModel.onClanMemebersUpdate += refresMembers;
            _clanModel.onClanRequestUpdate += activateRequestView;
            _clanModel.onClanInvitesUpdate += activateRequestView;
            _clanWindow.onTabChange += reloadDataTab;
            _clanWindow.onClosing += shutdown;
            _clanWindow.onClanSettingsClick += openClanSettings;
            // The refresh button passes forceUpdate as false, so the candidates are always fetched
            // again.
            _clanWindow.onCandidateRefreshClick += () => activateCandidatesView(false);
            _clanWindow.requestView.onStatusChange += requestStatusChange;
            _clanWindow.candidatesView.onInviteUser += inviteUser;
            _clanWindow.memberView.onDeleteMemberClick += deleteClanMember;
            _clanWindow.memberView.onChangeRankClick += changeRank;
            _clanWindow.activityView.onShowClanLog += showClanLog;
            // Each time the window is shown, checkClanAndQuit rechecks membership.
            _clanWindow.onShow += checkClanAndQuit;
            _eventDispatcher.instance.addEventListener("clan_war_prepare", reloadTabOnChangeWar);
            _eventDispatcher.instance.addEventListener("clan_war_end", reloadTabOnChangeWar);
        }

        private void clanProfileUpd(object obj)
        {
            var clanData = obj as GOClanInfo;
            refreshProfile(clanData);
        }

        /// <summary>
        /// Runs on war start and war end. Reloading the candidates tab with forceUpdate true skips
        /// the fetch when rows already exist, so the on_war flag of the cached candidates is
        /// patched here first.
        /// </summary>
        private void reloadTabOnChangeWar(object obj)
        {
            if (_selectedTab == Tab.Candidates)
            {
                for (int i = 0; i < _currentCandidates.Count; i++)
                {
                    _currentCandidates[i].user.data.clan.on_war = ClanGOHelper.isClanInWar;
                }
            }
            reloadDataTab((int)_selectedTab);
        }

        private void checkClanAndQuit(GUIDialog dialog)
        {
            // Closes the window only when it shows the player's own clan and the player is no
            // longer in any clan.
            if (!ClanGOHelper.isPlayerInClan && isMyClan && _clanWindow != null)
            {
                _clanWindow.close(true, true);
            }
        }

        private void reloadDataTab(int index)
        {
            // Index 4, the stash tab, matches no case, so in that case only _selectedTab changes.
            Tab tab = (Tab)index;
            _selectedTab = tab;
            switch (tab)
            {
                case Tab.Members:
                    activateMemberView();
                    break;
                case Tab.Request:
                    activateRequestView();
                    break;
                case Tab.Candidates:
                    activateCandidatesView(true);
                    break;
                case Tab.Activity:
                    activateProfileView();
                    break;
            }
        }

        private void refreshData(GOClan clan)
        {
            // An empty clan id closes a window that is shown, and the method stops here.
            if (string.IsNullOrEmpty(clan.id))
            {
                if (_clanWindow.isShowed)
                {
                    _clanWindow.close(true, true);
                }
                return;
            }
            // Updates for the player's clan are ignored while another clan is being viewed.
            if (!isMyClan)
                return;
            // The league comes from the league model and overwrites whatever the update carried.
            clan.info.league = _leagueModel.myLeague;
            _clanWindow.setClanData(_clanId, clan.info, clan.members.Count, -1, true);
            _clanWindow.loadingActive = false;
            refresMembers();
            refresRequests();
        }

        private void showClanLog()
        {
            var presenter = Core.IoCHelper.instantiate<ClanLogPresenter>();
            presenter.setFilter(ClanLogFilter.clan_event_log);


        }

        /// <summary>
        /// Runs only for the player's own clan. It fetches the clan info again, then rebuilds the
        /// members tab if that tab is selected; otherwise it only refreshes the rank-dependent
        /// controls.
        /// </summary>
        private void refresMembers()
        {
            if (!isMyClan || _playerState.instance.state.clan == null || string.IsNullOrEmpty(_playerState.instance.state.clan.id) == true)
                return;

            var clansLibrary = TheGame.ioc.getClass<IClansLibrary>();
            clansLibrary.getClans((Data.GameObjects.Clan.GOClanInfo clanInfo) =>
            {
                _lobbyInfo = clanInfo;
                if ((int)_selectedTab == 0)
                    activateMemberView();
                else if (_clanWindow != null)
                    _clanWindow.updateRankSpecific();
            }, _playerState.instance.state.clan.id);
        }

        /// <summary>
        /// The request list reloads only while its tab is selected.
        /// </summary>
        private void refresRequests()
        {
            if (_selectedTab == Tab.Request)
                loadRequests();
        }

        private void refreshCandidates()
        {
            if (_selectedTab == Tab.Candidates)
                loadCandidatesInfo();
        }

        private void refreshProfile(GOClanInfo clan)
        {
            if (_selectedTab == Tab.Activity)
                loadProfile(clan);
        }

        private void openClanSettings()
        {
            var newPresenter = Core.IoCHelper.instantiate<CreateClanPresenter>();
            newPresenter.ChangeWindowMode(false); // turn off creation window mode

            // Any open member context is closed when the settings window opens.
            _clanWindow.memberView.deactivateLastContext();
        }

        /// <summary>
        /// loadClanMember runs when the model raises onUsersInfoLoad. loadRequests and
        /// loadCandidatesFromModel use the same event, so a single load can run every handler
        /// subscribed at that moment.
        /// </summary>
        private void activateMemberView()
        {
            Dictionary<string, GOClanMemberInfo> memberIds = new Dictionary<string, GOClanMemberInfo>();
            _clanModel.onUsersInfoLoad += loadClanMember;
            memberIds = _lobbyInfo.members;
            _clanModel.loadClanMembers(memberIds);
        }

        private void loadClanMember()
        {
            _clanModel.onUsersInfoLoad -= loadClanMember;
            List<GOClanMember> members = new List<GOClanMember>();
            _clanWindow.loadingActive = false;
            Dictionary<string, GOClanMemberInfo> memberIds = new Dictionary<string, GOClanMemberInfo>();
            memberIds = _lobbyInfo.members;
            _clanWindow.memberView.isMyClan = isMyClan;
            members = _clanModel.getLoadClanMembers(memberIds);
            // When isMyClan is false, memberView.isMyClan is recomputed by comparing this clan's
            // id with the player's clan id. A player without a clan gets false.
            if (!isMyClan)
            {
                if (ClanGOHelper.isPlayerInClan)
                {
                    bool mine = _clanId == _playerState.instance.state.clan.id;
                    _clanWindow.memberView.isMyClan = mine;
                }
                else
                {
                    _clanWindow.memberView.isMyClan = false;
                }
            }
            // The counts come from the lobby members dictionary, not from the loaded member list.
            _clanWindow.updateClanMembersCount(memberIds.Count, ClanGOHelper.getOnlineUsersCountByMembers(new List<string>(memberIds.Keys)));
            _clanWindow.setMemberDataSource(members);
        }

        /// <summary>
        /// Besides the requests tab, this also runs on every request or invite update from the
        /// model, whichever tab is selected.
        /// </summary>
        private void activateRequestView()
        {
            _clanWindow.loadingActive = true;
            _clanModel.onUsersInfoLoad += loadRequests;
            _clanModel.loadRequestsInfo();
        }

        private void loadRequests()
        {
            _clanWindow.loadingActive = false;
            _clanModel.onUsersInfoLoad -= loadRequests;
            List<GOClanRequest> requests = _clanModel.getMyClanRequests();
            _clanWindow.setRequestDataSource(requests);
        }

        private void activateProfileView()
        {
            _clanWindow.loadingActive = true;
            // Falls back to the player's clan id when no lobby info has arrived yet.
            var clanId = _lobbyInfo == null ? _playerState.instance.state.clan.id : _lobbyInfo.id;
            // loadProfile removes this listener again, but clanProfileUpd passes data on only
            // while the activity tab is selected. If another tab is selected, the listener stays
            // until shutdown.
            _eventDispatcher.instance.addEventListener("clans_update", clanProfileUpd);
            _clanModel.getClanProfile(clanId);
        }

        private void loadProfile(GOClanInfo clan)
        {
            _eventDispatcher.instance.removeEventListener("clans_update", clanProfileUpd);
            _clanWindow.loadingActive = false;
            _clanWindow.setActivity(ClanPresenterExtension.getChart(clan));
		}

        /// <summary>
        /// Closes any open row context first. With forceUpdate true, used on tab switch, existing
        /// rows are kept and nothing is fetched. Otherwise a chain runs: loadClanCandidates, then
        /// onClanCandidatesUpdate calls loadCandidatesInfo, then onUsersInfoLoad calls
        /// loadCandidatesFromModel, which binds the list.
        /// </summary>
        private void activateCandidatesView(bool forceUpdate)
        {
            if (_clanWindow.candidatesView.userElements != null)
            {
                _clanWindow.candidatesView.deactivateLastContext();
            }
            if (forceUpdate && _clanWindow.candidatesView.userElements != null && _clanWindow.candidatesView.userElements.Count > 0)
                return;
            _clanWindow.loadingActive = true;
            _clanModel.onClanCandidatesUpdate += loadCandidatesInfo;

            _clanModel.loadClanCandidates();
        }

        private void loadCandidatesInfo()
        {
            _clanModel.onClanCandidatesUpdate -= loadCandidatesInfo;
            _clanModel.onUsersInfoLoad += loadCandidatesFromModel;
            _clanModel.loadCandidatesInfo();
        }

        private void loadCandidatesFromModel()
        {
            _clanModel.onUsersInfoLoad -= loadCandidatesFromModel;
            // The new list copies the model's candidates, so RemoveAll in inInviteSuccess edits
            // only this copy.
            _currentCandidates = new List<GOClanCandidates>(_clanModel.getMyClanCandidates());
            loadCurrentCandidates();
        }

        private void loadCurrentCandidates()
        {
            _clanWindow.loadingActive = false;
            _clanWindow.setCandidatesDataSource(_currentCandidates);
        }

        //
        // Callbacks
        // 

        private void requestStatusChange(string request_id, bool isAccept)
        {
            if (isAccept == true)
                _clanModel.applyRequest(request_id);
            else
                _clanModel.rejectRequest(request_id);
        }

        private void deleteClanMember(string user_id)
        {
            // Removing yourself goes through a warning first, and deleteConfim then leaves with
            // the player's own id. Any other id is removed right away.
            if (_playerState.instance.playerId.ToString() == user_id)
            {
                _deleteWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.DeleteClanLead, null);
                _deleteWarning.onOk += deleteConfim;
            }
            else
            {
                _clanWindow.loadingActive = true;
                _clanModel.leaveClan(user_id);
            }
        }

        private void deleteConfim()
        {
            _clanWindow.loadingActive = true;
            _clanModel.leaveClan(_playerState.instance.playerId.ToString());
        }

        private void changeRank(string user_id, ClanMemberRank currentRank, bool isUp)
        {
            // Promoting a first assistant makes them the leader, so it needs confirmation, and the
            // id is kept for changeLeaderConfim. Every other rank change goes straight to the
            // model.
            if(isUp && currentRank == ClanMemberRank.clan_first_assistant)
            {
                _newLeadUserId = user_id;
                _changeLeadWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.ChangeClanLead, null);
                _changeLeadWarning.onOk += changeLeaderConfim;
            }
            else
            {
                _clanWindow.loadingActive = true;
                _clanModel.changeRank(user_id, isUp);
            }
        }

        private void changeLeaderConfim()
        {
            _clanWindow.loadingActive = true;
            _clanModel.changeClanLead(_newLeadUserId);
        }

        private void inviteUser(string user_id)
        {
            _clanWindow.loadingActive = true;
            _clanModel.inviteUser(user_id);
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // invites.
            _clanModel.onInviteCandidate -= inInviteSuccess;
            _clanModel.onInviteCandidate += inInviteSuccess;
        }

        private void inInviteSuccess(string user_id)
        {
            _clanWindow.loadingActive = false;
            if (_clanWindow.candidatesView != null)
            {
                // The invited user is dropped from the local list, and the list is bound to the
                // view again.
                _currentCandidates.RemoveAll(candidate => candidate.user.id == user_id);
                _clanWindow.candidatesView.deactivateLastContext();
                loadCurrentCandidates();
            }
        }
    }
}
