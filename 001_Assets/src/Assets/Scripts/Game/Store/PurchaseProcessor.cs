/*
 * Passes purchases to the platform store binding and routes the store's purchase events back to
 * the code that started them. sendRequest refuses when the store is unavailable; otherwise it
 * keeps the caller's error callback and calls onComplete right away. A later purchase event
 * finishes the transaction and drops the kept callback, while a later error event calls the
 * callback once and drops it. Only one error callback is kept, so a second request replaces the
 * first one. Dispose removes the handlers that the constructor adds.
 */
using System;
using Platform.Store;

namespace Game.Store
{
    /// <summary>
    /// Покупка за реальные деньги через магазин платформы: запрос принимается, если магазин доступен,
    /// ответ магазина о покупке или ошибке доходит до того, кто её начал
    /// </summary>
    public class PurchaseProcessor : IPurchaseProcessor
    {
        private const string LogTag = "PurchaseProcessor";

        private readonly ILog _log;
        private readonly IStoreBinding _store;
        private Action _onError;

        public PurchaseProcessor(ILog log, IStoreBinding store)
        {
            _log = log;
            _store = store;
            _store.onProductPurchased += onProductPurchased;
            _store.onPurchaseError += onPurchaseError;
        }

        public bool isSilentMode { get; set; }

        public void sendRequest(string productId, string itemType, string itemId, string option, string itemIdent,
            string currency, float price, string product, string priceTier, Action onComplete, Action onError)
        {
            if (!_store.isAvailable())
            {
                _log.LogErrorFormat(LogTag, "store is not available, can't buy '{0}'", productId);
                // When the store is unavailable, the error callback runs synchronously and nothing
                // is kept for later events.
                onError();
                return;
            }

            _log.LogFormat(LogTag, "purchase '{0}' ({1} {2}, {3} {4})", productId, itemType, itemId, price, currency);
            _onError = onError;
            onComplete();
        }

        public void triggerUnfinishedTransactions()
        {
            _store.triggerUnfinishedTransactions();
        }

        public bool isSandbox()
        {
            return _store.isSandbox();
        }

        public bool isStoreAvailable()
        {
            return _store.isAvailable();
        }

        public void Dispose()
        {
            _store.onProductPurchased -= onProductPurchased;
            _store.onPurchaseError -= onPurchaseError;
        }

        private void onProductPurchased(string transactionId, string productId, string receipt)
        {
            _log.LogFormat(LogTag, "purchased '{0}', transaction {1}", productId, transactionId);
            // Each reported purchase is finished here, whichever request started it.
            _store.finishTransaction(transactionId, productId);
            _onError = null;
        }

        private void onPurchaseError(string transactionId, string productId, string error)
        {
            // Silent mode only mutes the error log; the callback still runs.
            if (!isSilentMode)
            {
                _log.LogErrorFormat(LogTag, "purchase of '{0}' failed: {1}", productId, error);
            }

            // Clearing the field before invoking means a callback that starts a new request keeps
            // its new callback, and a repeated error event does not call the old one again.
            Action onError = _onError;
            _onError = null;
            if (onError != null)
            {
                onError();
            }
        }
    }
}
