/*
 * Connects the stash model to the two stash windows. The constructor opens StashDataView, fills it
 * from the model and subscribes to its events and to model updates. shutdown runs when the data
 * view is closing and removes the model subscription. Manage opens ManageStashView with the
 * current rank settings. Applying sends the four shares to the model, closes that view and redraws
 * the data view using the player's reward computed for the new shares.
 */
using UnityEngine;

namespace GameGUI.Windows.Clan
{
    public class ClanStashPresenter
    {
        private readonly IGUIManager _guiManager;
        private StashDataView _stashDataView;
        private readonly IClanStashModel _clanStashModel;
        private ManageStashView _manageStashView;

        public ClanStashPresenter(IGUIManager guiManager, IClanStashModel clanStashModel)
        {
            _guiManager = guiManager;
            _clanStashModel = clanStashModel;

            _stashDataView = _guiManager.loadWindow<StashDataView>();
            _stashDataView.show();
            _stashDataView.setStashData(_clanStashModel.getClanStashValue(), _clanStashModel.getMyStashReward(), _clanStashModel.isRewardAvalible());
            _stashDataView.onManageClick += showManageWindow;
            _stashDataView.onClaimClick += claim;
            _stashDataView.onLogClick += logShow;
            _stashDataView.onClosing += shutdown;

            // The unsubscribe in shutdown is what stops the model's event from keeping this
            // presenter and its closed view reachable.
            _clanStashModel.onClanStashUpdate += refreshStashData;
        }

        public void shutdown(IGUIView a)
        {
            _clanStashModel.onClanStashUpdate -= refreshStashData;
        }

        private void refreshStashData()
        {
            _stashDataView.setStashData(_clanStashModel.getClanStashValue(), _clanStashModel.getMyStashReward(), _clanStashModel.isRewardAvalible());
        }

        private void showManageWindow()
        {
            // The field holds the latest manage window; applyChanges unsubscribes from that window
            // and closes it.
            _manageStashView = _guiManager.loadWindow<ManageStashView>();
            _manageStashView.show();
            _manageStashView.setStashItemsParams(_clanStashModel.getClanStashSettings(), _clanStashModel.getClanStashValue());
            _manageStashView.onApplyClick += applyChanges;
        }

        private void applyChanges(float leader, float first_assistant, float officier, float member)
        {
            _clanStashModel.editStash(leader, first_assistant, officier, member);
            _manageStashView.onApplyClick -= applyChanges;
            _manageStashView.close();
            // The player's share is computed from the shares just applied rather than from the
            // model's stored settings.
            _stashDataView.setStashData(_clanStashModel.getClanStashValue(), 
                _clanStashModel.getMyStashReward(leader, first_assistant, officier, member), 
                _clanStashModel.isRewardAvalible());
        }

        /// <summary>
        /// Opens the clan log presenter filtered to stash entries.
        /// </summary>
        private void logShow()
        {
            var log = Core.IoCHelper.instantiate<ClanLogPresenter>();
            log.setFilter(ClanLogFilter.clan_stash_log);
        }

        /// <summary>
        /// Claims with a null argument and hides the claim button right away, without waiting for a
        /// model update.
        /// </summary>
        private void claim()
        {
            _clanStashModel.claimStash(null);
            _stashDataView.isClaimActive = false;
        }
    }
}
