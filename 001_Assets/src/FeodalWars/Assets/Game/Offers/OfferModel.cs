/*
 * Exposes the player's offers from player state and signals when they change. State handlers for
 * "offers" and "offers.chest" raise onOffersChanged and onChestOffer; the chest event fires only
 * when a live chest offer exists. getOfferData and getChestOfferData share one rule: skip bought
 * and expired offers, then take the latest started_at. userSeenOffer is read and written through
 * the game model's remote storage under the offer_seen key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Server;

namespace Game.Offers
{
	/// <summary>
	/// Предложения (офферы) игрока из состояния игрока (offers): текущее предложение, предложение сундука,
	/// и какое предложение игрок уже видел (хранится на сервере)
	/// </summary>
	public class OfferModel : ServerModel, IOfferModel
	{
		private const string LogTag = "OfferModel";
		private const string SeenOfferKey = "offer_seen";

		private readonly IPlayerState _playerState;
		private readonly IGameModel _gameModel;
		private readonly IServerTime _serverTime;

		public event Action onOffersChanged;
		public event Action onChestOffer;

		public OfferModel(ILog log, IServer server, IPlayerState playerState, IGameModel gameModel, IServerTime serverTime)
			: base(log, server)
		{
			_playerState = playerState;
			_gameModel = gameModel;
			_serverTime = serverTime;
		}

		public OfferSaveData userSeenOffer
		{
			get { return _gameModel.remoteLoad<OfferSaveData>(SeenOfferKey); }
			set { _gameModel.remoteSave(SeenOfferKey, value); }
		}

		[UserStateHandler("offers")]
		public void offersUpdate(Dictionary<string, object> serverEvent)
		{
			if (onOffersChanged != null)
			{
				onOffersChanged();
			}
		}

		[UserStateHandler("offers.chest")]
		public void chestOffersUpdate(Dictionary<string, object> serverEvent)
		{
			// Nothing is raised when every chest offer is bought or expired, so subscribers are
			// not woken for a chest state with no live offer.
			if (getChestOfferData() != null && onChestOffer != null)
			{
				onChestOffer();
			}
		}

		/// <summary>
		/// Текущее предложение: не купленное и не закончившееся, из них - начатое последним
		/// </summary>
		public OfferData getOfferData()
		{
			var offers = _playerState.state.offers;
			if (offers == null || offers.current == null)
			{
				return null;
			}
			// Example: offers started at 100 and 200, with the later one bought, return the one
			// started at 100. Ties on started_at keep dictionary enumeration order.
			return offers.current.Values
				.Where(offer => !offer.is_buyed && isRunning(offer))
				.OrderByDescending(offer => offer.started_at)
				.FirstOrDefault();
		}

		public OfferData getChestOfferData()
		{
			var offers = _playerState.state.offers;
			if (offers == null || offers.chest == null)
			{
				return null;
			}
			return offers.chest.Values
				.Where(offer => !offer.is_buyed && isRunning(offer))
				.OrderByDescending(offer => offer.started_at)
				.FirstOrDefault();
		}

		private bool isRunning(OfferData offer)
		{
			// A duration of 0 or less means the offer never ends. Otherwise an offer whose ends_at
			// equals the server's current time counts as finished.
			return offer.duration <= 0 || offer.ends_at > _serverTime.nowTimestamp;
		}
	}
}
