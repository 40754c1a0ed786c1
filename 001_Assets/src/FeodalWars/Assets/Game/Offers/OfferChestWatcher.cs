/*
 * Shows the chest offer window once the region screen is free. The offer model's onChestOffer
 * event stores the current chest offer in _pendingOffer and calls init(). needUpdates reports work
 * only while that field is set. momentCame waits for a ready region screen with either no window
 * or only a non-modal one. onMomentCame then takes the pending offer, clears it and opens an
 * OfferPresenter of type Chest. Dispose unsubscribes from the model before the base cleanup.
 */
using Core;
using Data.GameObjects;
using GameGUI;

namespace Game.Offers
{
    // Пока открыт экран региона: когда модель офферов сообщает о сундучном оффере,
    // дожидается свободного момента на экране региона и показывает окно оффера-сундука
    public class OfferChestWatcher : GameModeWatcherInstance
    {
        private const string LogTag = "OfferChestWatcher";

        private readonly IOfferModel _offerModel;
        private readonly IGUIManager _guiManager;
        private readonly ILog _log;

        private OfferData _pendingOffer;

        public OfferChestWatcher(IGameModeWatcher gameModeWatcher, IOfferModel offerModel, IGUIManager guiManager, ILog log)
            : base(gameModeWatcher)
        {
            _offerModel = offerModel;
            _guiManager = guiManager;
            _log = log;

            _offerModel.onChestOffer += onChestOffer;
        }

        public override void Dispose()
        {
            _offerModel.onChestOffer -= onChestOffer;
            base.Dispose();
        }

        private void onChestOffer()
        {
            // A later chest event that arrives before the moment comes overwrites the earlier
            // pending offer, so only the newest one is shown.
            _pendingOffer = _offerModel.getChestOfferData();
            init();
        }

        protected override bool needUpdates()
        {
            return _pendingOffer != null;
        }

        protected override bool momentCame()
        {
            return _gameModeWatcher.regionScreenReady() &&
                   (_guiManager.currentWindow == null || !_guiManager.currentWindow.isModal);
        }

        protected override void onMomentCame()
        {
            // The field is cleared before showing so that needUpdates turns false and the same
            // offer is not opened twice.
            var offer = _pendingOffer;
            _pendingOffer = null;

            _log.LogFormat(LogTag, "show chest offer '{0}'", offer.product_id);
            var presenter = IoCUtility.instantiateWithDependencies<OfferPresenter>(TheGame.ioc, offer);
            presenter.showView(OfferPresenter.Types.Chest, true);
        }
    }
}
