/*
 * Server model holding current and chest offer data and the offers the player has seen, with
 * change events.
 */
namespace Game.Offers {
    using System;

    using Data.GameObjects;



    public interface IOfferModel : IServerModel, IDisposable {
        event Action onOffersChanged;
        event Action onChestOffer;
        OfferSaveData userSeenOffer { get; set; }
        OfferData getOfferData();
        OfferData getChestOfferData();
    }
}
