/*
 * Shows the current offer automatically when it is new to the player and the screen is idle. The
 * constructor subscribes to onOffersChanged and calls init() at once, and each change event calls
 * init() again through the home-thread helper. needUpdates is false while a presenter is open.
 * Otherwise it compares the current offer with userSeenOffer by id, ident and started_at.
 * momentCame needs a ready region screen, no window at all and unblocked input. onMomentCame opens
 * an Auto presenter and keeps it until its shutdown event.
 */
using Data.GameObjects;
using GameGUI;

namespace Game.Offers
{
	/// <summary>
	/// Показывает новое предложение (оффер), которое игрок ещё не видел, когда в игре подходящий момент:
	/// экран региона готов, окон нет, ввод не заблокирован
	/// </summary>
	public class OffersWaiter : GameModeWatcherInstance
	{
		private const string LogTag = "OffersWaiter";

		private readonly IOfferModel _offerModel;
		private readonly IGUIManager _guiManager;
		private readonly IGameEffects _gameEffects;
		private readonly IHomeThreadHelper _homeThreadHelper;
		private readonly ILog _log;

		private OfferPresenter _offerPresenter;

		public OffersWaiter(IGameModeWatcher gameModeWatcher, IOfferModel offerModel, IGUIManager guiManager,
			IGameEffects gameEffects, IHomeThreadHelper homeThreadHelper, ILog log) : base(gameModeWatcher)
		{
			_offerModel = offerModel;
			_guiManager = guiManager;
			_gameEffects = gameEffects;
			_homeThreadHelper = homeThreadHelper;
			_log = log;

			_offerModel.onOffersChanged += onOffersChanged;
			init();
		}

		public override int order { get { return 2; } }

		public override void Dispose()
		{
			_offerModel.onOffersChanged -= onOffersChanged;
			if (_offerPresenter != null)
			{
				_offerPresenter.close();
			}
			base.Dispose();
		}

		protected override bool needUpdates()
		{
			if (_offerPresenter != null)
			{
				return false;
			}
			var offer = _offerModel.getOfferData();
			// A null userSeenOffer makes equals return false, so any current offer counts as
			// unseen.
			return offer != null && !OfferSaveData.fromOfferData(offer).equals(_offerModel.userSeenOffer);
		}

		protected override bool momentCame()
		{
			return _gameModeWatcher.regionScreenReady() &&
				_guiManager.currentWindow == null &&
				!_gameEffects.inputBlocked;
		}

		protected override void onMomentCame()
		{
			var offer = _offerModel.getOfferData();
			_log.LogFormat(LogTag, "show offer '{0}'", offer.id);
			_offerPresenter = new OfferPresenter(_offerModel, _log, _guiManager, offer);
			_offerPresenter.onShutdown += onOfferShutdown;
			_offerPresenter.showView(OfferPresenter.Types.Auto, true);
		}

		private void onOfferShutdown(OfferPresenter presenter)
		{
			// Unsubscribing and clearing the reference lets needUpdates check for a newer offer
			// again.
			presenter.onShutdown -= onOfferShutdown;
			_offerPresenter = null;
		}

		private void onOffersChanged()
		{
			_homeThreadHelper.execute(_ =>
			{
				init();
			});
		}
	}
}
