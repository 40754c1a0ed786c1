/*
 * Drives the VIP status info window for one status type. The constructor loads, initialises and
 * shows the window and pushes the first data. It then subscribes to the VIP model, and for the
 * collection type to hero updates, so that any change rebuilds the view. Each update builds a
 * fresh VIPStatusInfo from the player state and passes it through the view's setData and then
 * updateData. Closing the window removes both subscriptions.
 */
using System;
using Common;
using Data.GameObjects;
using Game;
using Game.HeroCollection;
using Game.Store;
using Game.VIPStatus;
using StringInject;
using UnityEngine;

namespace GameGUI.Windows.VIPStatus
{
    public class VIPStatusInfoPresenter
    {
        private readonly IGUIManager _guiManager;
        private readonly IPlayerState _playerState;
        private readonly IVIPStatusModel _vipStatusModel;
        private readonly IHeroCollectionModel _heroCollectionModel;

        private GOVIPStatusType _type;

        private IVIPStatusInfoView _view;

        public VIPStatusInfoPresenter(GOVIPStatusType type, IGUIManager guiManager,
            IPlayerState playerState, IVIPStatusModel vipStatusModel, 
            IHeroCollectionModel heroCollectionModel, string titleLocalization)
        {
            _guiManager = guiManager;
            _playerState = playerState;
            _vipStatusModel = vipStatusModel;
            _heroCollectionModel = heroCollectionModel;

            _type = type;

            _view = _guiManager.loadWindow<VIPStatusInfoWindow>();
            _view.init(titleLocalization);
            _view.onClosed += shutDown;
            _view.show();
            
            // The first fill comes from this direct call, because the subscriptions below are
            // added only afterwards.
            updateView();

            _vipStatusModel.onDataUpdate += onUpdateVipStatus;  
            if (type == GOVIPStatusType.Collection)
            {
                // Hero changes matter only for the collection type, whose progress is the
                // collection weight.
                _heroCollectionModel.onHeroUpdated += onUpdateVipStatusHero;
            }
            
        }

        private void shutDown(IGUIView a)
        {
            _vipStatusModel.onDataUpdate -= onUpdateVipStatus;
            // Removing the hero handler also works for the payment type, where it was never added,
            // because removing an absent delegate does nothing.
            _heroCollectionModel.onHeroUpdated -= onUpdateVipStatusHero;           
        }

        private void updateView()
        {
            var vipStatusData = getVIPStatusInfo();
            _view.setData(vipStatusData);
            _view.updateData();
        }

        /// <summary>
        /// Returns null when the player has no VIP status or the type is neither Collection nor
        /// Payment. Each branch pairs the player's level for that type with the type's settings, a
        /// progress number and the store category that its button opens.
        /// </summary>
        private VIPStatusInfo getVIPStatusInfo()
        {
            var vipStatus = _playerState.state.vip_status;
            if (vipStatus == null)
            {
                return null;
            }
            
            switch (_type)
            {
                case GOVIPStatusType.Collection:
                    return new VIPStatusInfo()
                    {
                        type = GOVIPStatusType.Collection,
                        currentLevel = vipStatus.collection,
                        settings = BonusesHelper.getDataForType(BonusesHelper.VIPStatusSettingsData ,GOVIPStatusType.Collection),
                        progressValue = _heroCollectionModel.collectionWeight,
                        
                        onButtonClick = () =>
                        {
                            StoreHelper.showStore(ProductCategory.heroes);
                        }
                    };
                
                case GOVIPStatusType.Payment:
                    
                    // A missing counter leaves val at 0; the float total is truncated to int, e.g.
                    // 149.9 becomes 149.
                    _playerState.state.counters.TryGetValue(CountersHelper.CounterType.prem_all_time.ToString(), out float val);
                    
                    return new VIPStatusInfo()
                    {
                        type = GOVIPStatusType.Payment,
                        currentLevel = vipStatus.payments,
                        settings = BonusesHelper.getDataForType(BonusesHelper.VIPStatusSettingsData, GOVIPStatusType.Payment),

                        progressValue = (int)val,
                        
                        onButtonClick = () =>
                        {
                            StoreHelper.showStore(ProductCategory.premium);
                        }
                    };
                    
                default:
                    return null;
            }
        }

        private void onUpdateVipStatusHero(PlayerHero before, PlayerHero after)
        {
            updateView();
        }

        private void onUpdateVipStatus()
        {
            updateView();
        }
    }

    /// <summary>
    /// Plain data built by the presenter and shared by the window and every level item made from
    /// it.
    /// </summary>
    public class VIPStatusInfo
    {
        public GOVIPStatusType type;
        public int currentLevel;
        /// <summary>
        /// Compared by the next level's item against that level's first requirement.
        /// </summary>
        public int progressValue;
        public VIPStatusSettings.VIPStatusDataElement settings;
        public Action onButtonClick;
    }
}
