/*
 * Presents the end of one clan war. init looks up the war in the player's clan state and works out
 * which side is the player's. It then fetches both clans from the clans library and opens
 * ClanWarEndWindow with the result and the stolen stash and rating. The statistics button creates
 * a ClanWarStatPresenter for the same clans, and closing the window goes back to the previous
 * screen when the current screen is a ShipBattle.
 */
using Game.Auxiliary;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    public class ClanWarEndPresenter
    {
        private readonly Core.IEventDispatcher _eventDispatcher;
        private readonly Data.ILocalization _localization;

        private readonly IGUIManager _guiManager;
        private ClanWarEndWindow _view;
        private readonly Clan.IClanModel _clanModel;
        private readonly Game.Clan.ClanWar.IClanWarModel _clanWarModel;
        private readonly Game.IPlayerState _playerState;
        private readonly IClansLibrary _clansLibrary;

        public ClanWarEndPresenter(IGUIManager guiManager, Game.Clan.ClanWar.IClanWarModel clanWarModel, IClansLibrary clansLibrary, Game.IPlayerState playerState)
        {
            _guiManager = guiManager;
            _clanWarModel = clanWarModel;
            _playerState = playerState;
            _clansLibrary = clansLibrary;
        }

        public void init(string warId)
        {
            // An unknown war id opens nothing.
            if (!_playerState.state.clan.wars.ContainsKey(warId))
            {
                return;
            }
            var warData = _playerState.state.clan.wars[warId];
            // The player attacks when the war's attacker id equals their clan id. Friend and foe
            // follow from that: if attacker X is the player's clan, friend is X and foe is the
            // defender.
            var isPlayerAttacker = warData.attacker == _playerState.state.clan.id;
            var friendClan = _clansLibrary.clans.clan_users_info[isPlayerAttacker ? warData.attacker : warData.defender];
            var foeClan = _clansLibrary.clans.clan_users_info[isPlayerAttacker ? warData.defender : warData.attacker];
            _view = _guiManager.loadWindow<ClanWarEndWindow>();
            _view.onClosed += onClosing;
            _view.onShowStat += () =>
            {
                var warStatistics = Core.IoCUtility.instantiateWithDependencies<ClanWarStatPresenter>(TheGame.ioc);
                warStatistics.init(isPlayerAttacker, friendClan, foeClan, -1, _clanWarModel.friendPlayersCount, _clanWarModel.foePlayersCount);
            };
            _view.show();
            // Victory means the recorded winner is the player's clan. stash_steal is shown as clan
            // points and rating_steal as clan rating.
            _view.setData(isPlayerAttacker, friendClan, foeClan, warData.data.result.winner == _playerState.state.clan.id,
                new RecompenseHelper() { clan_points = warData.data.result.stash_steal, clan_rating = warData.data.result.rating_steal },
                _clanWarModel.friendPlayersCount, _clanWarModel.foePlayersCount);
        }

        /// <summary>
        /// Only a ShipBattle screen is left on close; any other screen stays.
        /// </summary>
        private void onClosing(IGUIView a)
        {
            if (_guiManager.currentScreen is ShipBattle)
            {
                _guiManager.openPreviousScreen();
            }
        }
    }
}
