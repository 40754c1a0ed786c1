/*
 * Opens the clan log window and keeps it up to date. Each refresh shows the loader and asks the
 * log model to load the log. The list is passed to the window only after both the user info and
 * the clan info load events have fired, in either order. A log update from the model triggers the
 * same refresh, and closing the window removes all of the presenter's model subscriptions.
 */
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan.Ladder;
using System.Linq;
using Core;
using Game;
using Server;

namespace GameGUI.Windows.Clan
{
    public class ClanLogPresenter
    {
        private readonly IClanLogModel _clanLogModel;
        private readonly IGUIManager _guiManager;
        private ClanLogWindow _clanLogWindow;
        private bool _isUseresLoaded;
        private bool _isClanInfoLoaded;
        
        /// <summary>
        /// The player state is resolved on first use and is read only to fill in the clan header.
        /// </summary>
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        /// <summary>
        /// The window is created and shown before the update subscription, so the first load comes
        /// from showClanLog and not from a model event.
        /// </summary>
        public ClanLogPresenter(ILog log, IClanLogModel clanLogModel, IGUIManager guiManager, IServer server)
        {
            _clanLogModel = clanLogModel;
            _guiManager = guiManager;
            showClanLog();
            _clanLogModel.onClanLogUpdate += refreshLog;
        }

        private void shutdown(IGUIView a)
        {
            _clanLogModel.onClanLogUpdate -= refreshLog;
            _clanLogModel.onUsersInfoLoad -= userInfoLoaded;
            _clanLogModel.onClansInfoLoad -= clanInfoLoaded;
        }

        /// <summary>
        /// This only works after the constructor has created the window.
        /// </summary>
        public void setFilter(ClanLogFilter filter)
        {
            _clanLogWindow.logFilter = filter;
        }
        
        private void showClanLog()
        {
            _clanLogWindow = _guiManager.loadWindow<ClanLogWindow>();
            setClanData();
            _clanLogWindow.show();
            _clanLogWindow.onClosing += shutdown;
            
            refreshLog();
        }

        /// <summary>
        /// Both flags are reset and each handler is removed before being added again. This keeps
        /// exactly one subscription, even after repeated refreshes.
        /// </summary>
        private void refreshLog()
        {
            _clanLogWindow.loadingActive = true;
            _clanLogWindow.setEmptyTextVisible = false;
            _isUseresLoaded = false;
            _isClanInfoLoaded = false;
            _clanLogModel.onUsersInfoLoad -= userInfoLoaded;
            _clanLogModel.onUsersInfoLoad += userInfoLoaded;
            _clanLogModel.onClansInfoLoad -= clanInfoLoaded;
            _clanLogModel.onClansInfoLoad += clanInfoLoaded;
            _clanLogModel.loadClanLog();
        }

        private void userInfoLoaded()
        {
            _isUseresLoaded = true;
            logInfoLoaded();
        }
        
        private void clanInfoLoaded()
        {
            _isClanInfoLoaded = true;
            logInfoLoaded();
        }

        /// <summary>
        /// This runs twice per load, once for each event. Only the second call, when both flags are
        /// set, hides the loader and passes the log list to the window.
        /// </summary>
        private void logInfoLoaded()
        {
            if (_isUseresLoaded && _isClanInfoLoaded)
            {
                _clanLogWindow.loadingActive = false;
                _clanLogWindow.setLogs(_clanLogModel.getMyClanLog());
            }
        }

        /// <summary>
        /// The clan id, info, member count and online count are read once, when the window opens.
        /// Later refreshes do not update the header.
        /// </summary>
        private void setClanData()
        {
            var clanData = _playerState.instance.state.clan;
            _clanLogWindow.setClanData(clanData.id, clanData.info, clanData.members.Count, ClanGOHelper.onlineUsersCount);
        }
    }
}
