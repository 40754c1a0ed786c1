/*
 * Adapts the StoreKitBridge plugin to IStoreBinding. The constructor subscribes to the bridge's
 * static purchase, error, message and restore events and then initialises it, and Dispose removes
 * those subscriptions. Purchases and errors that arrive before anyone subscribes are buffered and
 * replayed when a handler is added, so results reported early at startup are kept. Product
 * metadata is fetched through updateProducts and merged by product id into a cache that
 * getProducts returns. The other public methods pass straight through to the bridge.
 */
using System;
using System.Collections.Generic;
using Game.Store;
using Plugins.StoreCommon;
using Plugins.StoreKitPlugin;

namespace Platform.Store
{
	public class StoreBinding : IStoreBinding, IDisposable
	{
		/// <summary>
		/// Buffered copy of one purchase callback, held until onProductPurchased gets a subscriber.
		/// </summary>
		private struct PurchaseData
		{
			public string transactionId;
			public string productId;
			public string receipt;
		}

		private struct PurchaseErrorData
		{
			public string transactionId;
			public string productId;
			public string error;
		}
		
		/// <summary>
		/// Product cache. It stays null until the first successful updateProducts callback, so
		/// getProducts returns null before that.
		/// </summary>
		private class SavedProducts
		{
			public int version = 0;
			public List<StoreProduct> products = new List<StoreProduct>();
		}
		
		private const string LogTag = "StoreBinding";
		
		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private readonly List<PurchaseData> _delayedPurchases = new List<PurchaseData>();
		private readonly List<PurchaseErrorData> _delayedErrors = new List<PurchaseErrorData>();
		private SavedProducts _savedProducts = null;

		public event Action<string, string, string> onProductPurchased
		{
			add
			{
				_onProductPurchased += value;
				// The replay calls the combined delegate, so every current subscriber receives the
				// buffered purchases. The buffer is then cleared, so handlers added later see only
				// new events.
				if (_delayedPurchases.Count > 0)
				{
					foreach (var data in _delayedPurchases)
					{
						_onProductPurchased.Invoke(data.transactionId, data.productId, data.receipt);
					}
					_delayedPurchases.Clear();
				}
			}
			
			remove
			{
				_onProductPurchased -= value;
			}
		}

		public event Action<string, string, string> onPurchaseError
		{
			add
			{
				_onPurchaseError += value;
				// Same replay-then-clear rule as for purchases, applied to buffered errors.
				if (_delayedErrors.Count > 0)
				{
					foreach (var data in _delayedErrors)
					{
						_onPurchaseError.Invoke(data.transactionId, data.productId, data.error);
					}
					_delayedErrors.Clear();
				}
			}
			
 			remove
			{
				_onPurchaseError -= value;
			}
		}

		public event Action onRestoreComplete;
		
		private event Action<string, string, string> _onProductPurchased;
		private event Action<string, string, string> _onPurchaseError;

		public StoreBinding()
		{
			// Handlers are attached before init, so any callback the bridge raises from
			// initialisation reaches them.
			StoreKitBridge.onPurchased += onProductPurchasedHandler;
			StoreKitBridge.onError += onProductPurchaseErrorHandler;
			StoreKitBridge.onSendMessage += onSendMessage;
			StoreKitBridge.onRestoreComplete += onRestoreCompleteHandler;
			
			// Initialises the bridge with the public key from the service settings.
			StoreKitBridge.init(TheGame.ioc.getClass<Core.ISettings>().serviceSettings.googlePublicKey);
		}

		public void Dispose()
		{
			StoreKitBridge.onPurchased -= onProductPurchasedHandler;
			StoreKitBridge.onError -= onProductPurchaseErrorHandler;
			StoreKitBridge.onSendMessage -= onSendMessage;
			StoreKitBridge.onRestoreComplete -= onRestoreCompleteHandler;
		}

		public IList<StoreProduct> getProducts()
		{
			return _savedProducts?.products;
		}

		public void updateProducts(Action onDone, Action<string> onError, string concreteProduct = "")
		{
			// A null or empty concreteProduct refreshes every id in the store config; otherwise
			// only that one product is requested.
			var storeProductIds = new List<string>();
			if (string.IsNullOrEmpty(concreteProduct))
 			{
 				var config = TheGame.ioc.getClass<Game.Store.IStoreConfigReader>().getConfig();
 				storeProductIds = config.items;
 			}
 			else
 			{
 				storeProductIds = new List<string> { concreteProduct };
 			}

			requestProducts(storeProductIds, (products) =>
			{
				// Results are merged instead of replacing the cache: an entry with the same
				// productId is overwritten and new ids are appended. Example: cache [A, B] and
				// result [B', C] gives [A, B', C].
				_savedProducts = _savedProducts ?? new SavedProducts();
				if (products != null && products.Count > 0)
				{
					for (int i = 0; i < products.Count; i++)
					{
						var index = _savedProducts.products.FindIndex(product => product.productId == products[i].productId);
						if (index == -1)
						{
							_savedProducts.products.Add(products[i]);
						}
						else
						{
							_savedProducts.products[index] = products[i];
						}
					}
				}
				// onDone runs even when the store returns no products.
				onDone?.Invoke();
			}, (error) => { onError(error); });
		}
		
		private void requestProducts(IList<string> productIds, Action<IList<StoreProduct>> onDone, Action<string> onError)
		{
			// The cast needs productIds to be a List<string>, which is what updateProducts passes
			// in both branches.
			StoreKitBridge.validateProductIdentifiers((productIds as List<string>).ToArray(), onDone, onError);
		}

		public void purchaseProduct(string productId, string payload)
		{
			StoreKitBridge.purchaseProduct(productId, payload);
		}

		public void finishTransaction(string transactionId, string productId = "")
		{
			StoreKitBridge.finishTransaction(transactionId, productId);
		}

		public void triggerUnfinishedTransactions()
		{
			StoreKitBridge.triggerUnfinishedTransactions();
		}

		public void restore()
		{
			StoreKitBridge.restore();
		}

		public bool isSandbox()
		{
			return StoreKitBridge.isSandbox();
		}

		public bool isAvailable()
		{
			return StoreKitBridge.isAvailable();
		}
		
		private void onProductPurchasedHandler(string transactionId, string productId, string receipt)
		{
			_log.instance.LogFormat(LogTag, "Transaction Id: {0}; productId: {1}, receipt: {2}",
                transactionId, productId, receipt);
			// With no subscriber the purchase is queued instead of dropped; the add accessor
			// replays it later.
			if (_onProductPurchased != null)
			{
				_onProductPurchased.Invoke(transactionId, productId, receipt);
			}
			else
			{
				_delayedPurchases.Add(new PurchaseData()
				{
					transactionId = transactionId,
					productId = productId,
					receipt = receipt
				});
			}
		}

		private void onProductPurchaseErrorHandler(string transactionId, string productId, string error)
		{
			if (_onPurchaseError != null)
			{
				_onPurchaseError.Invoke(transactionId, productId, error);
			}
			else
			{
				_delayedErrors.Add(new PurchaseErrorData()
				{
					transactionId = transactionId,
					productId = productId,
					error = error
				});
			}
			
			// Every error is also forwarded as a message, whether it was delivered or buffered.
			onSendMessage(string.Format("Error: {0} {1}", productId, error));
		}

		private void onSendMessage(string message)
		{
			// Bridge messages and purchase errors are reported under the "AdditionalPurchaseData"
			// key.
			Flogs.SendErrorToFlog("AdditionalPurchaseData", new string[] { "Message", message });
		}
		
		private void onRestoreCompleteHandler()
		{
			onRestoreComplete?.Invoke();
		}
	}
}
