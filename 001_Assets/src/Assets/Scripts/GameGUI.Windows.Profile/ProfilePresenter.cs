/*
 * Drives the player profile window. The constructor loads the window, subscribes to its events and
 * asks the profile model for the profile; the callback updateData then fills labels, button states
 * and stat panels and opens the General tab. Switching tabs reuses chart lists that getChart
 * builds from the loaded profile the first time each tab is shown and keeps in a Hashtable, and a
 * static extension class turns each pie item into a Chart whose detail entries are read by
 * reflection. The presenter also handles avatar and nickname edits, opening or unblocking private
 * chat, the ship screen, and leaving or inviting to a clan, while clan war events toggle the leave
 * controls. Closing the window unsubscribes the listeners and drops the pending profile request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.GameObjects.Chat;
using Data.Settings;
using GameGUI.Chat;
using GameGUI.Windows.Chat;
using GameGUI.Windows.Clan;
using Game;
using Game.Chat;
using Game.Quest;

using UnityEngine;

using Object = UnityEngine.Object;

namespace GameGUI.Windows.Profile
{
    /// <summary>
    /// Most handlers read _showingProfile and assume that updateData has already stored a non-null
    /// profile in it.
    /// </summary>
    public class ProfilePresenter
    {
        private readonly IGUIManager _guiManager;
        private readonly IPlayerState _playerState;
        private readonly IProfileModel _profileModel;
        private readonly IGameModel _gameModel;
        /// <summary>
        /// The server and chat model are reached through .instance when a handler needs them, not
        /// passed into the constructor.
        /// </summary>
        private readonly LazyInjection<Server.IServer> _server = new LazyInjection<Server.IServer>();
        private readonly IProfileView _profileView;
        private readonly IClanModel _clanModel;
        private readonly IGameSettingsServer _gameSettingsServer;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly LazyInjection<IChatModel> _chatModel = new LazyInjection<IChatModel>();
        /// <summary>
        /// Set by updateData and updateShow. It stays null until the first response arrives, or
        /// afterwards if the model returned null.
        /// </summary>
        private Data.GameObjects.ProfileDetailed _showingProfile;
        /// <summary>
        /// Maps each Tab to its List&lt;Chart&gt;, sized to the number of Tab values. Entries are
        /// never removed, so a tab keeps the chart built from the profile that was loaded when the
        /// tab was first shown, even after updateShow swaps the profile.
        /// </summary>
        private readonly Hashtable _charts = new Hashtable(Enum.GetValues(typeof(Tab)).Length);
        /// <summary>
        /// The most recent leave-clan warning. Clan war events lock or unlock its OK button while
        /// it exists.
        /// </summary>
        private MessageBoxWindow _deleteWarning;

        /// <summary>
        /// The window events are wired before show(), and the profile request comes last, so the
        /// view is ready when updateData runs. userId is captured by the onClosed lambda so the
        /// pending request can be cancelled later.
        /// </summary>
        public ProfilePresenter(IProfileModel profileModel, IGUIManager guiManager, IPlayerState playerState, string userId,
            IClanModel clanModel, IGameSettingsServer gameSettingsServer, IGameModel gameModel, IEventDispatcher eventDispatcher)
        {
            _guiManager = guiManager;
            _playerState = playerState;
            _profileModel = profileModel;
            _clanModel = clanModel;
            _eventDispatcher = eventDispatcher;
            _gameSettingsServer = gameSettingsServer;
            _gameModel = gameModel;

            _profileModel.onProfileUpdated += updatePlayerProfile;

            // This is the window that was current before the profile window loads. Its closing
            // runs shutDown, which removes the clan war listeners.
            var lastWindow = guiManager.currentWindow;
            if (null != lastWindow)
                lastWindow.onClosed += shutDown;

            _profileView = guiManager.loadWindow<ProfileWindow>();
            _profileView.onTabChanged += updateData;
            _profileView.onOpenPortraits += showPortraitsSelection;
            _profileView.onClanLeave += tryLeaveClan;
            // Two closed handlers run: one disposes the presenter, the other withdraws the profile
            // request that used the updateData callback.
            _profileView.onClosed += _ => Dispose();
            _profileView.onClosed += _ => _profileModel.removeProfileRequest(userId, updateData);
            _profileView.onInviteToClan += inviteToClan;
            _profileView.onLookAtShip += onLookAtShip;
            _profileView.onOpenPrivateChat += onOpenPrivateChat;
            _profileView.onUnblockPrivateChat += onUnblockPrivateChat;
            _profileView.show();
            // The loading indicator stays on until updateData answers.
            _profileView.loadingActive = true;

            _profileModel.get(userId, updateData);
        }

        /// <summary>
        /// Evaluates to false while no profile is loaded.
        /// </summary>
        private bool isMe
        {
            get { return null != _showingProfile && _showingProfile.id == _playerState.playerId; }
        }

        /// <summary>
        /// The view argument is ignored, which is why Dispose can pass null.
        /// </summary>
        private void shutDown(IGUIView a)
        {
            _eventDispatcher.removeEventListener("clan_war_prepare", revisibleInWar);
            _eventDispatcher.removeEventListener("clan_war_end", revisibleOutWar);
        }

        private void Dispose()
        {
            _profileModel.onProfileUpdated -= updatePlayerProfile;
            shutDown(null);
            Data.ProfanityFilter.Dispose();
        }

        /// <summary>
        /// Registers the clan war listeners before the availability check, so they are in place
        /// even when the window is closed right away. Dispose removes them.
        /// </summary>
        private void updateData(Data.GameObjects.ProfileDetailed profile)
        {
            _profileView.loadingActive = false;
            _profileView.dataReceived();
            _eventDispatcher.addEventListener("clan_war_prepare", revisibleInWar);
            _eventDispatcher.addEventListener("clan_war_end", revisibleOutWar);

            _showingProfile = profile;
            // A profile is unavailable if it is null, or if it is locked and belongs to someone
            // else. The player's own locked profile is still shown.
            if (null == profile || (isMe == false && profile.locked))
            {
                _profileView.close(true, false);
                MessageBoxWindow.showError("dialog/message/description/game_profile_unavailable");
                return;
            }

            _profileView.level = _showingProfile.level;
            _profileView.profileName = _showingProfile.name;
            _profileView.profileAvatarImage = _profileModel.avatarIdToImageId(_showingProfile.avatar);
            _profileView.playerScore = profile.rating;
            // Passes the overall main progress value together with one converted value per region.
            _profileView.setMainProgress(profile.pve.main_progress.value, profile.pve.main_progress.regions.ConvertAll(region => region.value));
            _profileView.editButton = isMe;
            // The ship button is Invisible when there is no tech tree. It is Unavalible only on
            // the player's own profile while tech_tree_lock is set; other players' profiles ignore
            // that flag.
            ButtonState openshipButtonState = ButtonState.Avalible;
            if (_showingProfile.tech_tree == null)
            {
                openshipButtonState = ButtonState.Invisible;
            }
            else if (isMe && _playerState != null && _playerState.state != null && _playerState.state.getGlobalFlag(GlobalFlags.tech_tree_lock))
            {
                openshipButtonState = ButtonState.Unavalible;
            }
            _profileView.setOpenShipButtonState(openshipButtonState);

            updatePrivateMessageButtonState();

            // Clan items are refreshed first. Clan header data is sent only when the clan has a
            // non-empty name.
            revisibleClanItems();
            if (profile.clan != null && false == string.IsNullOrEmpty(profile.clan.name))
                _profileView.setClanData(profile.clan.id, profile.clan.name, profile.clan.avatar, profile.clan.region, ClanGOHelper.isClanInWar, profile.clan.league);

            // These tab buttons must stay disabled when their data is missing, because getChart
            // reads clan_info and defenders without null checks.
            if (profile.clan_info == null)
                _profileView.disableTabButton(Tab.Clan);

            if (profile.defenders == null || (isMe && _playerState != null && _playerState.state != null && _playerState.state.getGlobalFlag(GlobalFlags.defenders_screen_lock)))
                _profileView.disableTabButton(Tab.Defenders_Ship);

            var heroes = _showingProfile.general.heroes;
            var activity = _showingProfile.general.activity;
            var pvp = _showingProfile.pvp;
            var defenders = _showingProfile.defenders;

            // Each createStatsPanel call adds a new panel to the tab, and the addStat calls that
            // follow fill it. General and PvP get two panels each.
            var panel = _profileView.createStatsPanel(Tab.General);
            _profileView.addStat(panel, "heroes_collected").update(heroes.collected.value, heroes.collected.total);
            // Hero power is floored before display.
            _profileView.addStat(panel, "heroes_power").update(Common.Utils.floorFloat(heroes.power));

            panel = _profileView.createStatsPanel(Tab.General);
            _profileView.addStat(panel, "achievements").update(activity.achievements.value, activity.achievements.total);
            _profileView.addStat(panel, "hero_task_completed").update(activity.hero_task_completed);

            panel = _profileView.createStatsPanel(Tab.PvP);
            _profileView.addStat(panel, "ownership_time").update(Common.TimeFormatter.formatTimeShort(pvp.pvp_building.total_owned_time, true));
            _profileView.addStat(panel, "holding").update(pvp.pvp_building.holding.value, pvp.pvp_building.holding.total);

            panel = _profileView.createStatsPanel(Tab.PvP);
            _profileView.addStat(panel, "tour_attacks").update(pvp.tour.successful_attacks);
            _profileView.addStat(panel, "tour_defends").update(pvp.tour.successful_defends);

            // The second defenders panel holds only the power stat, which is created with the
            // "DefendersStat" variant.
            if (defenders != null)
            {
                panel = _profileView.createStatsPanel(Tab.Defenders_Ship);
                _profileView.addStat(panel, "clan_wars_defenses_total").update(defenders.battles.all);
                _profileView.addStat(panel, "defenders_defends_succesesful").update(defenders.battles.victory);
                panel = _profileView.createStatsPanel(Tab.Defenders_Ship);
                var stat = _profileView.addStat(panel, "defenders_power", "DefendersStat");
                stat.update(defenders.defenders.weight);
            }
            // Passes whether the profile is banned, together with its ban details.
            _profileView.setBunStatus(_showingProfile.status == ProfileStatus.banned, _showingProfile.ban);

            // Opens the General tab, which builds and caches its chart.
            updateData(Tab.General);
        }

        /// <summary>
        /// Used after unblocking chat. It replaces the stored profile and refreshes only the
        /// private chat button; the other view fields and the cached charts stay as they were.
        /// </summary>
        private void updateShow(Data.GameObjects.ProfileDetailed profile)
        {
            _showingProfile = profile;
            updatePrivateMessageButtonState();
        }

        /// <summary>
        /// Tab change handler: shows the tab, then its chart, which is taken from the cache or
        /// built on demand.
        /// </summary>
        private void updateData(Tab tab)
        {
            _profileView.showTab(tab);
            _profileView.showChart(getChart(tab));
        }

        /// <summary>
        /// Returns the cached list if there is one. Otherwise it builds one slice per pie item of
        /// the tab, each with its own color and name. Any Tab value without a case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private List<Chart> getChart(Tab tab)
        {
            if (_charts.ContainsKey(tab))
                return _charts[tab] as List<Chart>;

            List<Chart> result = new List<Chart>();

            switch (tab)
            {
                case Tab.General:
                    result.Add(_showingProfile.general.pie.pve.toChart(GUIConstant.ColorAction, "general_pve"));
                    result.Add(_showingProfile.general.pie.tour.toChart(GUIConstant.ColorAttention, "general_tour"));
                    result.Add(_showingProfile.general.pie.pvp_building.toChart(GUIConstant.ColorInfo, "general_pvpbuilding"));
                    result.Add(_showingProfile.general.pie.pvp_ship.toChart(GUIConstant.ColorWarning, "general_pvpship"));
                    break;
                case Tab.PvE:
                    result.Add(_showingProfile.pve.pie.encounters.toChart(GUIConstant.ColorInfo, "pve_encounters"));
                    result.Add(_showingProfile.pve.pie.special.toChart(GUIConstant.ColorAction, "pve_special"));
                    break;
                case Tab.PvP:
                    result.Add(_showingProfile.pvp.pie.pvp_building.toChart(GUIConstant.ColorInfo, "pvp_pvpbuilding"));
                    result.Add(_showingProfile.pvp.pie.tour.toChart(GUIConstant.ColorAction, "pvp_tour"));
                    result.Add(_showingProfile.pvp.pie.pvp_ship.toChart(GUIConstant.ColorWarning, "pvp_pvpship"));
                    result.Add(_showingProfile.pvp.pie.clan_wars.toChart(GUIConstant.ColorActionExtra, "pvp_clan_wars"));
                    break;
                case Tab.Clan:
                    result.Add(_showingProfile.clan_info.pie.@event.toChart(GUIConstant.ColorInfo, "clan_event"));
                    result.Add(_showingProfile.clan_info.pie.boss.toChart(GUIConstant.ColorBoss, "clan_boss"));
                    result.Add(_showingProfile.clan_info.pie.war.toChart(GUIConstant.ColorActionExtra, "clan_wars"));
                    break;
                case Tab.Defenders_Ship:
                    result.Add(_showingProfile.defenders.pie.tour.toChart(GUIConstant.DefendersTournamentInfo, "defenders_tour"));
                    result.Add(_showingProfile.defenders.pie.ship.toChart(GUIConstant.DefendersShipsInfo, "defenders_ship"));
                    result.Add(_showingProfile.defenders.pie.clan_wars.toChart(GUIConstant.DefendersClanInfo, "defenders_clan_wars"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // If every slice has value 0 (for example PvE with encounters 0 and special 0), the
            // slices are replaced by one dummy slice of value 1 with an empty name. That
            // placeholder is cached like a real chart.
            if (!Common.Utils.has(result, chart => chart.value != 0f))
            {
                result.Clear();
                result.Add(new Chart(GUIConstant.ColorPaltry, 1, string.Empty) { dummy = true });
            }

            _charts.Add(tab, result);

            return result;
        }

        #region AvatarPicker
        /// <summary>
        /// Unsubscribes itself, so each warning restores the chart only once.
        /// </summary>
        private void deleteWarning_onClosing(IGUIView a)
        {
            _deleteWarning.onClosing -= deleteWarning_onClosing;
            changePieVisible();
        }

        private void changePieVisible()
        {
            _profileView.blockInput = false;
            _profileView.chartActive = true;
        }

        /// <summary>
        /// Returns early when checkActiveDialog rejects the call. The name price is set when the
        /// window opens and again each time the name change section is shown, so it follows the
        /// current counter.
        /// </summary>
        private void showPortraitsSelection()
        {
            if (!GUIUtils.checkActiveDialog(_profileView)) return;
            IProfileEditView avatarWindow = _guiManager.loadWindow<ProfileAvatarWindow>();
            setChangeNamePrice(avatarWindow);
            // Apply saves the avatar and closes the window only once the save has succeeded or
            // nothing has changed.
            avatarWindow.onApply += () => checkUpdateAvatar(avatarWindow, avatarWindow.close);
            // The new name is written to the edit window only after setNickname reports success.
            avatarWindow.onNameEdit += str => checkUpdateNickname(str, () => avatarWindow.profileName = str);
            avatarWindow.onShowChangeName += () => setChangeNamePrice(avatarWindow);

            var avatars = _profileModel.avatars;
            avatarWindow.show(avatars, _gameModel.getGlobalFlag(GlobalFlags.tutorial_finished));
            avatarWindow.profileName = _showingProfile.name;
            avatarWindow.profileAvatarImage = _profileModel.avatarIdToImageId(_showingProfile.avatar);
        }

        /// <summary>
        /// Reads the user_change_name counter, which counts as 0 when it is missing. With a free
        /// limit of 2, a count of 1 gives a price of 0 premium, while a count of 2 gives the
        /// configured price.
        /// </summary>
        private void setChangeNamePrice(IProfileEditView view)
        {
            float nameChangeCount = 0;
            _gameModel.player.counters.TryGetValue(CountersHelper.CounterType.user_change_name.ToString(), out nameChangeCount);
            if (nameChangeCount < _gameSettingsServer.settings.user_nickname_change_free_limit)
            {
                view.changeNamePrice = new Game.Auxiliary.RecompenseHelper() { premium = 0 };
            }
            else
            {
                view.changeNamePrice = _gameSettingsServer.settings.user_nickname_change_price;
            }
        }

        /// <summary>
        /// Errors other than "disconnected" are shown using the error code appended to the dialog
        /// description key. onDone is not called on failure.
        /// </summary>
        private void checkUpdateNickname(string name, Action onDone)
        {
            _profileModel.setNickname(name, onDone, error =>
            {
                if (error != "disconnected")
                    MessageBoxWindow.showError("dialog/message/description/" + error);
            });
        }

        private void checkUpdateAvatar(IProfileEditView avatarWindow, Action onDone)
        {
            var newAvatar = avatarWindow.profileAvatarImage;

            // An empty or unchanged avatar finishes at once, with no server call.
            if (string.IsNullOrEmpty(newAvatar) || _showingProfile.avatar == newAvatar)
                onDone();
            else
                _profileModel.setAvatar(newAvatar, onDone, error =>
                {
                    if (error != "disconnected")
                        MessageBoxWindow.showError("dialog/message/description/" + error);
                });
        }
        #endregion

        /// <summary>
        /// Applies only while the player's own profile is shown. It copies the name and avatar from
        /// the player state into both the stored profile and the view; the rating is re-sent from
        /// the stored profile unchanged.
        /// </summary>
        private void updatePlayerProfile()
        {
            if (_showingProfile == null || _showingProfile.id != _playerState.playerId) return;

            var name = _playerState.profile.name;
            _profileView.profileName = _showingProfile.name = name;

            var avatar = _playerState.profile.avatar;
            _profileView.profileAvatarImage = _profileModel.avatarIdToImageId(_showingProfile.avatar = avatar);
            _profileView.playerScore = _showingProfile.rating;
        }

        /// <summary>
        /// Closes the profile window, every donators window and every chat window, then a new
        /// ChatPresenter opens the private room for this user id.
        /// </summary>
        private void onOpenPrivateChat()
        {
            if (!GUIUtils.checkActiveDialog(_profileView)) return;
            _profileView.close(true, true);

            _guiManager.getAllWindows<DonatorsWindow>().ForEach(w => w.close(true, true));
            _guiManager.getAllWindows<ChatWindow>().ForEach(w => w.close(true, true));

            var presenter = IoCHelper.instantiate<ChatPresenter>();
            presenter.showPrivateRoom(_showingProfile.id.ToString());
        }

        /// <summary>
        /// Unbans the user, then requests the profile again with updateShow so the chat button
        /// reflects the new state.
        /// </summary>
        private void onUnblockPrivateChat()
        {
            _chatModel.instance.unbanUserById((int)_showingProfile.id);
            _profileModel.get(_showingProfile.id.ToString(), updateShow);
        }

        private void onLookAtShip()
        {
            if (!GUIUtils.checkActiveDialog(_profileView)) return;
            // team stays null when either level of defenders data is missing. The button is
            // Invisible without a tech tree, so tech_tree is expected to be non-null here.
            var team = _showingProfile.defenders == null || _showingProfile.defenders.defenders == null
                ? null : _showingProfile.defenders.defenders.team;
            // The last argument is true when the ship belongs to someone else.
            _guiManager.openScreen<TechTreeScreen>(_showingProfile.tech_tree.ident, screen => { screen.setShipInfo(_showingProfile.tech_tree, team, !isMe); });
        }

        /// <summary>
        /// The button stays Invisible for the player's own profile or when there is no chat info.
        /// The reason defaults to an empty string and the expiry to null.
        /// </summary>
        private void updatePrivateMessageButtonState()
        {
            ProfileChatInfo chatInfo = _showingProfile.private_chat;
            var privateChatButtonState = ButtonState.Invisible;
            var roomInfo = _chatModel.instance.getRoomInfoByUserID((int)_showingProfile.id);
            var reason = chatInfo == null ? "" : chatInfo.reason;
            long? expired_at = chatInfo == null ? null : (long?)chatInfo.expired_at;
            if (!isMe && chatInfo != null)
            {
                // The checks run in order: available; friend-locked room or "in_your_blacklist"
                // gives Blocked; a room ban with "you_on_blacklist" gives Unavalible with that
                // ban's reason and expiry; a room-count-limit reason gives Avalible if a room with
                // this user already exists; anything else gives Unavalible.
                if (chatInfo.available)
                    privateChatButtonState = ButtonState.Avalible;
                else if ((roomInfo != null && roomInfo.isFriendLock) || chatInfo.reason == "in_your_blacklist")
                    privateChatButtonState = ButtonState.Blocked;
                else if (roomInfo != null && roomInfo.banInfo != null && roomInfo.banInfo.reason == "you_on_blacklist")
                {
                    privateChatButtonState = ButtonState.Unavalible;
                    reason = roomInfo.banInfo.reason;
                    expired_at = roomInfo.banInfo.expired_at;
                }
                else if (ProfileModel.isChatBlockReasonRoomCountLimit(chatInfo.reason) && roomInfo != null)
                    privateChatButtonState = ButtonState.Avalible;
                else
                    privateChatButtonState = ButtonState.Unavalible;

                // An inactive chat server overrides the result with Unavalible and
                // "chat_unavailable", while keeping any expiry already chosen.
                if (!_server.instance.isServerActive(Server.ServerType.Chat))
                {
                    privateChatButtonState = ButtonState.Unavalible;
                    reason = "chat_unavailable";
                }
            }

            _profileView.setPrivateChatButtonState(privateChatButtonState, reason, expired_at);
        }

        /// <summary>
        /// Hides the chart while the warning is open. OK confirms the leave, and closing the
        /// warning restores the chart and input.
        /// </summary>
        private void tryLeaveClan()
        {
            if (!GUIUtils.checkActiveDialog(_profileView)) return;
            _deleteWarning = SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.DeleteClanLead, null);
            _profileView.chartActive = false;

            _deleteWarning.onOk += onLeaveClanConfim;
            _deleteWarning.onClosing += deleteWarning_onClosing;
        }

        /// <summary>
        /// Leaves with the player's own profile id, whichever profile is shown, and hides the leave
        /// button and clan items without waiting for the server.
        /// </summary>
        private void onLeaveClanConfim()
        {
            _clanModel.leaveClan(_playerState.profile.id.ToString());
            _profileView.leaveButton = false;
            _profileView.revisibleClanItems(isMe, false);
        }

        /// <summary>
        /// When a clan war is being prepared, refreshes the clan items and leave button and locks
        /// the OK button of any open leave warning.
        /// </summary>
        private void revisibleInWar(object obj)
        {
            revisibleClanItems();
            _profileView.refreshLeaveBtn(true);
            if (_deleteWarning != null)
                _deleteWarning.lockedOkBtn = true;
        }

        /// <summary>
        /// When the war ends, refreshes the items again and unlocks the warning's OK button.
        /// </summary>
        private void revisibleOutWar(object obj)
        {
            revisibleClanItems();
            _profileView.refreshLeaveBtn(false);
            if (_deleteWarning != null)
                _deleteWarning.lockedOkBtn = false;
        }

        /// <summary>
        /// Does nothing before a profile is loaded. The invite reason stays none for the player's
        /// own id or when the player lacks invite rights; otherwise the clan model supplies it.
        /// </summary>
        private void revisibleClanItems()
        {
            if (_showingProfile != null)
            {
                InviteReason inviteReason = InviteReason.none;
                _profileView.revisibleClanItems(isMe, _showingProfile.clan != null && false == string.IsNullOrEmpty(_showingProfile.clan.name));
                if (_showingProfile.id.ToString() != _playerState.id)
                    inviteReason = ClanGOHelper.PlayerRights.canInviteToClan ? _clanModel.getInviteReason(_showingProfile.id.ToString()) : InviteReason.none;
                _profileView.setInviteClan(inviteReason);
            }
        }

        private void inviteToClan()
        {
            _clanModel.inviteUser(_showingProfile.id.ToString());
        }
    }

    /// <summary>
    /// Every overload wraps a different pie item type the same way, taking its value and its info
    /// object and prefixing the detail names with the chart name.
    /// </summary>
    public static class ProfilePresenterExtension
    {
        public static Chart toChart(this Data.GameObjects.ProfileGeneral.BattleItem item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvE.Pie.Encounters item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvE.Pie.Special item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvP.Pie.PvPBuilding item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvP.Pie.Tournament item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvP.Pie.PvPShip item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfilePvP.Pie.ClanWars item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfileClan.Pie.EventData item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfileClan.Pie.BossData item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfileClan.Pie.WarData item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        public static Chart toChart(this Data.GameObjects.ProfileDefenders.Pie.PieItem item, Color color, string name)
        {
            return new Chart(color, item.value, name, item.info.toChartDetail(name));
        }

        /// <summary>
        /// Makes one detail per public field of the info object, read by reflection, in the order
        /// GetFields returns them. With the prefix "pve_encounters", a field named total becomes
        /// "pve_encounters_total", and its value is stored as an object.
        /// </summary>
        private static Chart.ChartDetail[] toChartDetail(this object item, string prependToName)
        {
            var fields = item.GetType().GetFields();
            var result = new Chart.ChartDetail[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var value = field.GetValue(item);
                var name = string.Format("{0}_{1}", prependToName, field.Name);
                result[i] = new Chart.ChartDetail(name, value);
            }
            return result;
        }
    }
}
