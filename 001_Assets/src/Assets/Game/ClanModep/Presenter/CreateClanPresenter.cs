/*
 * Drives the clan create/edit window. Constructing the presenter loads and shows the window at
 * once, wiring the clan model's error, update and price events to handlers here and the window's
 * create, edit, rename and delete events to model calls. A player whose clan has a non-empty id
 * gets the window in edit mode; anyone else triggers clanCreatePrepare, and the price later
 * arrives through onReceivedClanPrice. While in create mode, a clan update opens the clan view
 * through a fresh ClanPresenter and closes this window. Closing the window unsubscribes the model
 * handlers.
 */
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using Game.Auxiliary;
using Game.Clan;
using Game.Clan.ClanWar;
using Game;
using System;
using Data.Server.Clan;
using Core;

namespace GameGUI.Windows.Clan
{
    public class CreateClanPresenter
    {
        private readonly IClanModel                     _clanModel;
        private readonly IClanWarModel                  _clanWarModel;
        private readonly IGUIManager                    _guiManager;
        private readonly IPlayerState                   _playerState;
        private          ClanCreateWindow               _createWindow;

        /// <summary>
        /// Gates clanDataReceived. showCreateClan sets it to true and ChangeWindowMode can clear
        /// it, and while it is false a clan update leaves this window open.
        /// </summary>
        private          bool                           _isCreateClanMode;

        public CreateClanPresenter(IClanModel clanModel, IClanWarModel clanWarModel, IGUIManager guiManager, IPlayerState playerState)
        {
            _clanModel = clanModel;
            _guiManager = guiManager;
            _playerState = playerState;
            _clanWarModel = clanWarModel;
            // The window is built and shown as a side effect of construction; no separate show
            // call exists.
            showCreateClan();                          
        }

        /// <summary>
        /// Runs from the window's onClosing event and detaches the handlers added in
        /// showCreateClan, so a closed window stops receiving clan errors, updates and prices.
        /// </summary>
        private void shutdown(IGUIView view)
        {
            _clanModel.onClanChangeFailed -= clanChangeError;
            _clanModel.onPlayerClanUpdate -= clanDataReceived;
            _clanModel.onReceivedClanPrice -= clanCreatePriceReceived;
            _createWindow.onChangeName -= changeName;
        }

        public void ChangeWindowMode(bool isCreate)
        {
            _isCreateClanMode = isCreate;
        }

        private void showCreateClan()
        {
            _isCreateClanMode = true;
            _clanModel.onClanChangeFailed += clanChangeError;
            _clanModel.onPlayerClanUpdate += clanDataReceived;
            _clanModel.onReceivedClanPrice += clanCreatePriceReceived;

            _createWindow = _guiManager.loadWindow<ClanCreateWindow>();
            // Create requests go straight to the model with the parameters the window assembles.
            _createWindow.onCreate += _clanModel.clanCreate;
            _createWindow.onEdit += tryEditClan;
            _createWindow.onChangeName += changeName;
            // Deletion destroys the clan through the model and then closes the window.
            _createWindow.onDelete += () =>
            {
                _clanModel.clanDestroy();
                _createWindow.close(true, true);
            };
            _createWindow.onClosing += shutdown;

            // The icon grids must exist before setEditMode runs, because edit mode looks up the
            // saved avatar parts among these created icons.
            _createWindow.initImages(_clanModel.clanImgColours, _clanModel.clanEmblems, _clanModel.clanBackgrounds,
                _clanModel.clanCountries, _clanModel.getUserCountry());

            // This is copied before show and setEditMode because both the delete handler and edit
            // mode read it.
            _createWindow.isClanInWar = _clanWarModel.isClanInWar;
            _createWindow.show();

            // Edit mode needs both a clan object and a non-empty id. Otherwise creation
            // preparation is requested, which leads to the price callback.
            if (_playerState.state.clan != null && !string.IsNullOrEmpty(_playerState.state.clan.id))
            {
                _createWindow.setEditMode(_playerState.state.clan.info);
            }
            else
            {
                _clanModel.clanCreatePrepare();
            }
        }
    	
    	private void changeName(string name)
        {
            _clanModel.changeName(name);
        }

        /// <summary>
        /// Parses the string type into the game-object ClanType enum; Enum.Parse throws on a name
        /// it does not know. clanEdit is called only when a compared field differs from the current
        /// clan info. In every case the loading overlay is cleared and the window closes.
        /// </summary>
        private void tryEditClan(ClanCreateParams parameters)
        {
            GOInnerClanInfo clanInfo = _playerState.state.clan.info;
            Data.GameObjects.Clan.ClanType type = (Data.GameObjects.Clan.ClanType)Enum.Parse(typeof(Data.GameObjects.Clan.ClanType), parameters.type);
            if (parameters.avatar != clanInfo.avatar
                || parameters.min_power != clanInfo.min_power
                || parameters.min_rating != clanInfo.min_rating
                || parameters.region != clanInfo.region
                || type != clanInfo.type
                || parameters.min_power != clanInfo.min_power)
                _clanModel.clanEdit(parameters);
            _createWindow.loadingActive = false;
            _createWindow.close(true, true);
        }

        /// <summary>
        /// Reacts only in create mode; it hands off to the clan view and closes the creation
        /// window.
        /// </summary>
        private void clanDataReceived(GOClan clan)
        {
            if (_isCreateClanMode)
            {
                ClanPresenter clanPresenter = IoCHelper.instantiate<ClanPresenter>();
                clanPresenter.showClan();
                _createWindow.close(true, true);
            }
        }

        /// <summary>
        /// Shows the message and resets the displayed name to the current clan's name, or to empty
        /// when there is no clan info. It also clears the loading overlay so the user can try
        /// again.
        /// </summary>
        private void clanChangeError(string message)
        {
            MessageBoxWindow.showError(message);
            _createWindow.clanName = _playerState.state.clan != null && _playerState.state.clan.info != null ?
                _playerState.state.clan.info.name : string.Empty;
            _createWindow.loadingActive = false;
        }

        private void clanCreatePriceReceived(RecompenseHelper price)
        {
            _createWindow.price = price;
        }
    }
}
