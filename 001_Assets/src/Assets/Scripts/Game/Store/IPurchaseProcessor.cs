/*
 * Sends a purchase request with product, item and price details plus completion and error
 * callbacks. It can retrigger unfinished transactions and reports sandbox and store availability;
 * isSilentMode is settable and the processor is disposable.
 */
using System;

namespace Game.Store
{
    public interface IPurchaseProcessor : IDisposable
    {
        bool isSilentMode { get; set; }
        void sendRequest(
            string productId,
            string itemType,
            string itemId,
            string option,
            string itemIdent,
            string currency,
            float price,
            string product,
            string priceTier,
            Action onComplete,
            Action onError
        );
        void triggerUnfinishedTransactions();
        bool isSandbox();
        bool isStoreAvailable();
    }
}
